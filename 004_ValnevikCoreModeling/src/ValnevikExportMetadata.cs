using System.Collections.Immutable;

namespace Valnevik.Core.Modeling;

/// <summary>
/// Metadata about an export operation to another DEX implementation.
/// </summary>
/// <param name="TargetFormat">Target system identification (e.g., "DMUX_Backup").</param>
/// <param name="AppliedSimplifications">Simplifications that were applied during export (e.g., dropping normalization details).</param>
/// <param name="Warnings">Warning messages about round-trip fidelity concerns.</param>
public sealed record ValnevikExportMetadata(
    string TargetFormat,
    ImmutableArray<string> AppliedSimplifications,
    ImmutableArray<string> Warnings);
