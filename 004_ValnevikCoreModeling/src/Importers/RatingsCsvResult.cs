using System.Collections.Immutable;
using System.Linq;

namespace Valnevik.Core.Modeling.Importers;

/// <summary>
/// Result of reading a RatingsCSV file using the VALNEVIK model.
/// Contains structured alternative ratings with per-criterion values and optional uncertainty bounds,
/// plus metadata about the import process.
/// </summary>
/// <param name="Ratings">List of alternative ratings parsed from CSV.</param>
/// <param name="Warnings">Non-fatal issues encountered during import.</param>
/// <param name="Errors">Fatal issues that prevent successful import.</param>
/// <param name="ScaleBoundUpdates">Proposed numeric scale bound updates based on observed values in the import.</param>
/// <param name="Mode">Import mode (preserve existing scales vs. re-index scales to observed extremes).</param>
public sealed record RatingsCsvResult(
    ImmutableArray<ValnevikAlternativeRating> Ratings,
    ImmutableArray<string> Warnings,
    ImmutableArray<string> Errors,
    ImmutableArray<NumericScaleBoundUpdate> ScaleBoundUpdates = default,
    RatingsCsvImportMode Mode = RatingsCsvImportMode.PreserveScales)
{
    /// <summary>Whether the ratings import was successful (no errors).</summary>
    public bool Success => Errors.IsDefaultOrEmpty;

    /// <summary>Number of alternative records parsed.</summary>
    public int Count => Ratings.IsDefaultOrEmpty ? 0 : Ratings.Length;

    /// <summary>Total count of ratings with uncertainty bounds.</summary>
    public int UncertaintyCount => Ratings.IsDefaultOrEmpty ? 0 : Ratings.Count(r => r.Uncertainty != null);
}
