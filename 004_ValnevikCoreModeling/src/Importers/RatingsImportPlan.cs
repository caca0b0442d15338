/*
 * Carries the result of planning a ratings CSV import. It holds the changes to apply (rating
 * upserts and removals, new and removed alternatives, and scale bound updates), the names and
 * counts found while matching CSV rows and columns against the model, and the options used.
 * Success and IsEmpty are derived from the arrays, and BuildReport renders the whole plan as plain
 * text, either as a preview or after applying. Every array check uses IsDefaultOrEmpty first, so
 * arrays left at their default value behave as empty instead of throwing on Length.
 */
using System.Collections.Immutable;
using System.Linq;
using System.Text;
using Valnevik.Core.Modeling;

namespace Valnevik.Core.Modeling.Importers;

/// <summary>
/// Identifies one existing rating cell: the criterion block and the alternative it rates.
/// </summary>
public readonly record struct RatingKey(int CriterionBlockId, int AlternativeId);

/// <summary>The outcome of planning a ratings CSV import, carried over to the apply step.</summary>
public sealed record RatingsImportPlan(
    ImmutableArray<ValnevikAlternativeRating> RatingUpserts,
    ImmutableArray<RatingKey> RatingRemovals,
    ImmutableArray<ValnevikAlternative> NewAlternatives,
    ImmutableArray<int> RemovedAlternativeIds,
    ImmutableArray<NumericScaleBoundUpdate> ScaleBoundUpdates,
    ImmutableArray<string> UnmatchedCsvCriteria,
    ImmutableArray<string> UnmatchedCsvAlternatives,
    ImmutableArray<string> ModelCriteriaNotInCsv,
    ImmutableArray<string> ModelAlternativesNotInCsv,
    ImmutableArray<string> Duplicates,
    ImmutableArray<string> NoScaleCriteria,
    int MatchedCriteria,
    int MatchedAlternatives,
    int RatingsToSet,
    int RatingsToClear,
    int UnratedCells,
    int OffScaleCells,
    ImmutableArray<string> Warnings,
    ImmutableArray<string> Errors,
    RatingsImportOptions Options)
{
    /// <summary>The plan has no hard errors.</summary>
    public bool Success => Errors.IsDefaultOrEmpty || Errors.Length == 0;

    /// <summary>
    /// True only when all five change arrays are empty. The name lists, counts, warnings and errors
    /// are not consulted, so a plan holding only unmatched names or warnings still counts as empty.
    /// </summary>
    public bool IsEmpty => (RatingUpserts.IsDefaultOrEmpty || RatingUpserts.Length == 0)
        && (RatingRemovals.IsDefaultOrEmpty || RatingRemovals.Length == 0)
        && (NewAlternatives.IsDefaultOrEmpty || NewAlternatives.Length == 0)
        && (RemovedAlternativeIds.IsDefaultOrEmpty || RemovedAlternativeIds.Length == 0)
        && (ScaleBoundUpdates.IsDefaultOrEmpty || ScaleBoundUpdates.Length == 0);

    /// <summary>A plain-text report of the planned or applied import.</summary>
    public string BuildReport(string fileName, string modelName, bool applied)
    {
        var b = new StringBuilder();
        // The applied flag alone selects the header word, so the same plan produces both the
        // preview text and the post-import text.
        var status = applied ? "IMPORTED" : "PREVIEW";

        _ = b.AppendLine($"VALNEVIK6 Ratings Import — {status}");
        _ = b.AppendLine($"Model:  {modelName}");
        _ = b.AppendLine($"CSV:    {fileName}");
        // The three option values are interpolated with their default string form.
        _ = b.AppendLine($"Mode:   {Options.OverwriteMode}   Unrated: {Options.UnratedHandling}   Off-scale: {Options.OffScaleMode}");
        _ = b.AppendLine();
        _ = b.AppendLine("Matches");
        _ = b.AppendLine($"  criteria matched:      {MatchedCriteria}");
        _ = b.AppendLine($"  alternatives matched:  {MatchedAlternatives}");
        _ = b.AppendLine($"  ratings to set:        {RatingsToSet}");
        _ = b.AppendLine($"  ratings to clear:      {RatingsToClear}");
        _ = b.AppendLine($"  unrated cells:         {UnratedCells}");
        _ = b.AppendLine($"  off-scale cells:       {OffScaleCells}");
        _ = b.AppendLine();

        // The no-scale block comes before the other lists. It adds fixed explanatory lines and
        // then the names, and is left out entirely when there are none.
        if (!NoScaleCriteria.IsDefaultOrEmpty && NoScaleCriteria.Length > 0)
        {
            _ = b.AppendLine($"WARNING: {NoScaleCriteria.Length} matched criterion/criteria have NO scale — their numeric");
            _ = b.AppendLine("ratings cannot be normalized and were clamped to [0,1] (values usually collapse to 1).");
            _ = b.AppendLine("Assign scales first (e.g. via the F4 scales CSV) and re-import.");
            AppendList(b, "Criteria with no scale", NoScaleCriteria);
        }

        AppendList(b, "CSV criteria with NO model match (ignored)", UnmatchedCsvCriteria);
        AppendList(b, "CSV alternatives with NO model match (ignored)", UnmatchedCsvAlternatives);
        AppendList(b, "Model criteria absent from the CSV (left unchanged)", ModelCriteriaNotInCsv);
        AppendList(b, "Model alternatives absent from the CSV (left unchanged)", ModelAlternativesNotInCsv);
        AppendList(b, "Duplicates", Duplicates);

        if (!NewAlternatives.IsDefaultOrEmpty && NewAlternatives.Length > 0)
        {
            // Alternatives are projected to their names so the shared list helper can print them.
            AppendList(b, "New alternatives to add", NewAlternatives.Select(a => a.Name).ToImmutableArray());
        }

        if (!RemovedAlternativeIds.IsDefaultOrEmpty && RemovedAlternativeIds.Length > 0)
        {
            // The plan holds only ids for removals, so this section prints a count rather than
            // names.
            _ = b.AppendLine($"Alternatives to remove: {RemovedAlternativeIds.Length}");
            _ = b.AppendLine();
        }

        if (!ScaleBoundUpdates.IsDefaultOrEmpty && ScaleBoundUpdates.Length > 0)
        {
            // Each update becomes one line of the form name, old worst–best, arrow, new
            // worst–best. For example, a scale "Cost" going from 0–10 to 0–12 prints as "Cost:
            // 0–10 → 0–12".
            AppendList(b, "Scale bound updates",
                ScaleBoundUpdates.Select(u => $"{u.ScaleName}: {u.OldWorst}–{u.OldBest} → {u.NewWorst}–{u.NewBest}").ToImmutableArray());
        }

        // Warnings and errors always come last. Each is omitted when empty, like every other list.
        AppendList(b, "Warnings", Warnings);
        AppendList(b, "Errors", Errors);

        return b.ToString();
    }

    /// <summary>
    /// Writes nothing for a default or empty array. Otherwise it writes the heading with the item
    /// count, one indented dash line per item, then a blank line. For example, heading "Duplicates"
    /// with items a and b yields "Duplicates (2)", "  - a", "  - b", then an empty line.
    /// </summary>
    private static void AppendList(StringBuilder sb, string heading, ImmutableArray<string> items)
    {
        if (items.IsDefaultOrEmpty || items.Length == 0)
        {
            return;
        }

        _ = sb.AppendLine($"{heading} ({items.Length})");
        foreach (var item in items)
        {
            _ = sb.AppendLine($"  - {item}");
        }

        _ = sb.AppendLine();
    }
}
