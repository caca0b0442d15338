using System.Collections.Immutable;

namespace Valnevik.Core.Modeling;

/// <summary>
/// Metadata about an import operation from another DEX implementation.
/// </summary>
/// <param name="SourceFormat">Source system identification (e.g., "DMUX_Backup" or "DEX26_Book").</param>
/// <param name="SourceFileName">Original file name imported.</param>
/// <param name="HadUncertaintyData">True when the source data contained uncertainty values that were imported
/// as the model's authoritative [L, M, U, s, a] block.</param>
/// <param name="HadComplexPairwiseMatrices">True if pairwise comparison matrices contained non-numeric or degenerate values.</param>
/// <param name="HadValueFunctions">True if value functions were present and imported as piecewise-linear functions.</param>
/// <param name="OmittedFeatures">Any features that were omitted during import due to unsupported structure.</param>
/// <param name="Warnings">Additional warning messages from the import pipeline.</param>
public sealed record ValnevikImportMetadata(
    string SourceFormat,
    string SourceFileName,
    bool HadUncertaintyData,
    bool HadComplexPairwiseMatrices,
    bool HadValueFunctions,
    ImmutableArray<string> OmittedFeatures,
    string? Warnings = null);
