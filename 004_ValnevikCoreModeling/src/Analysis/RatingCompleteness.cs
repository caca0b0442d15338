/*
 * Counts how many leaf criteria each alternative has been rated on, and how many ratings are still
 * missing across the model. RatedLeaves fixes the leaf set, ComputePerAlternative counts ratings
 * on that set per alternative, and ComputeModelTotals sums those counts.
 */
namespace Valnevik.Core.Modeling.Analysis;

/// <summary>Unmet-needs style completeness for leaf alternative ratings.</summary>
public static class RatingCompleteness
{
    public static IReadOnlyList<ValnevikHBlock> RatedLeaves(ValnevikModel model)
    {
        // Level 0 blocks are excluded; IsDefaultOrEmpty also covers an uninitialized children
        // array.
        return model.Blocks.Where(b => b.Level > 0 && (b.Children.IsDefaultOrEmpty || b.Children.Length == 0)).ToList();
    }

    public static IReadOnlyDictionary<int, (int Completed, int Total)> ComputePerAlternative(ValnevikModel model)
    {
        IReadOnlyList<ValnevikHBlock> leaves = RatedLeaves(model);
        var leafIds = leaves.Select(l => l.Id).ToHashSet();
        var completedByAlt = new Dictionary<int, int>();
        if (!model.Ratings.IsDefaultOrEmpty)
        {
            // Grouping by criterion and alternative counts each pair once, so repeated ratings of
            // one cell add only 1.
            foreach (IGrouping<(int, int), ValnevikAlternativeRating> g in model.Ratings
                         .Where(r => leafIds.Contains(r.CriterionBlockId))
                         .GroupBy(r => (r.CriterionBlockId, r.AlternativeId)))
            {
                int altId = g.Key.Item2;
                completedByAlt[altId] = completedByAlt.GetValueOrDefault(altId) + 1;
            }
        }

        var result = new Dictionary<int, (int, int)>();
        // Only alternatives in the model get an entry, and every total is the leaf count; e.g. 5
        // leaves with 3 rated gives (3, 5).
        foreach (ValnevikAlternative alt in model.Alternatives)
        {
            int done = completedByAlt.GetValueOrDefault(alt.Id);
            result[alt.Id] = (done, leaves.Count);
        }

        return result;
    }

    public static (int UnmetNeeds, int TotalCells) ComputeModelTotals(ValnevikModel model)
    {
        IReadOnlyDictionary<int, (int Completed, int Total)> per = ComputePerAlternative(model);
        // E.g. two alternatives at (3, 5) and (5, 5) give 2 unmet out of 10 cells.
        int total = per.Values.Sum(v => v.Total);
        int completed = per.Values.Sum(v => v.Completed);
        return (total - completed, total);
    }
}
