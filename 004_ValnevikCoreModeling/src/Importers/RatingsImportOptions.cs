using System.Collections.Immutable;

namespace Valnevik.Core.Modeling.Importers;

/// <summary>
/// Runner-overridable knobs for consuming a square rating CSV.
/// </summary>
public sealed record RatingsImportOptions
{
    /// <summary>
    /// Cell strings that mean "rating not supplied" (case-insensitive). Default:
    /// "Unrated", "", "-999", "NaN", "none".
    /// </summary>
    public static readonly ImmutableArray<string> DefaultUnratedMarkers =
        ["Unrated", "", "-999", "NaN", "none"];

    /// <summary>What to do with overwrite conflicts from earlier sources.</summary>
    public RatingsOverwriteMode OverwriteMode { get; init; }

    /// <summary>
    /// Must not be a default ImmutableArray; enumerating one in IsUnratedMarker throws.
    /// </summary>
    public ImmutableArray<string> UnratedMarkers { get; init; } = DefaultUnratedMarkers;

    public UnratedHandling UnratedHandling { get; init; }

    /// <summary>What to do when a cell parses to a value greater than the scale maximum.</summary>
    public OffScaleMode OffScaleMode { get; init; }

    /// <summary>Case-insensitive trim-equality check against <see cref="UnratedMarkers"/>.</summary>
    public bool IsUnratedMarker(string cell)
    {
        // Both sides are trimmed, so the "" marker also matches whitespace-only cells. A null cell
        // throws here.
        string trimmed = cell.Trim();
        foreach (string marker in UnratedMarkers)
            if (string.Equals(trimmed, marker.Trim(), StringComparison.OrdinalIgnoreCase))
                return true;
        // With no markers configured, every cell counts as rated.
        return false;
    }
}
