using System.Collections.Immutable;

namespace Valnevik.Core.Modeling.Importers;

/// <summary>
/// Result of importing a VALNEVIK .ahp XML file.
/// </summary>
/// <param name="Success">Whether the import succeeded.</param>
/// <param name="Warnings">List of warning messages (non-fatal issues during import).</param>
/// <param name="OmittedFeatures">List of VALNEVIK features that were recognized but not persisted by the schema.</param>
/// <param name="ErrorMessage">Error message if import failed, null otherwise.</param>
public sealed record ImportResult(
    bool Success,
    ImmutableArray<string> Warnings,
    ImmutableArray<string> OmittedFeatures,
    string? ErrorMessage = null);
