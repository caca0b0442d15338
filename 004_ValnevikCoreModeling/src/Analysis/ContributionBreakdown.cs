using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Globalization;
using System.Linq;

namespace Valnevik.Core.Modeling.Analysis;

/// <summary>
/// Contribution-breakdown analytics: each alternative's evaluation score aggregated along a
/// contribution line — a criterion block is divided into its descendants at the contribution level
/// (a leaf is its own single contribution) and every alternative's segment is the sum of the
/// contributions of the leaves under that subcriterion. Levels are the 0-based internal
/// indices shown in the UI as "Level N+1".
/// </summary>
public static class ContributionBreakdown
{
    /// <summary>The levels that can act as a contribution line (level ≥ 1 has a parent level above).</summary>
    public static IReadOnlyList<ContributionLevelOption> ContributionLevels(ValnevikModel model)
    {
        if (model == null || model.Blocks.IsDefaultOrEmpty) return Array.Empty<ContributionLevelOption>();
        // Level 0 is excluded because a contribution line needs a level above it to break down.
        return model.Blocks.Select(b => b.Level).Where(l => l >= 1).Distinct().OrderBy(l => l)
            .Select(l => new ContributionLevelOption(l, LevelName(model, l))).ToList();
    }

    /// <summary>Blocks strictly above the level with at least one descendant on it — the valid criteria to break down.</summary>
    public static IReadOnlyList<ContributionCriterionOption> CriteriaAboveLevel(ValnevikModel model, int contributionLevel)
    {
        if (model == null || model.Blocks.IsDefaultOrEmpty) return Array.Empty<ContributionCriterionOption>();
        Dictionary<int, ValnevikHBlock> byId = model.Blocks.ToDictionary(b => b.Id);
        return model.Blocks
            .Where(b => b.Level < contributionLevel && HasDescendantAtLevel(byId, b.Id, contributionLevel))
            .OrderBy(b => b.Level).ThenBy(b => b.Name)
            .Select(b => new ContributionCriterionOption(b.Id, b.Name, b.Level, LevelName(model, b.Level) + ": " + b.Name))
            .ToList();
    }

    /// <summary>Compute the contribution breakdown; null when the criterion or level does not exist.</summary>
    public static ContributionBreakdownResult Compute(ValnevikModel model, DecisionAnalysis analysis, int criterionBlockId, int contributionLevel)
    {
        if (model == null || model.Blocks.IsDefaultOrEmpty || analysis == null) return null;
        Dictionary<int, ValnevikHBlock> byId = model.Blocks.ToDictionary(b => b.Id);
        // The criterion must sit strictly above the contribution level; an equal or deeper level
        // has nothing to split into.
        if (!byId.TryGetValue(criterionBlockId, out ValnevikHBlock crit) || crit.Level >= contributionLevel) return null;

        // Blocks with VerticalPos of zero or less sort after all positioned ones, then by name, so
        // segment order is stable across calls.
        List<ValnevikHBlock> subs = DescendantsAtLevel(byId, criterionBlockId, contributionLevel)
            .Select(id => byId[id])
            .OrderBy(b => b.VerticalPos > 0 ? b.VerticalPos : int.MaxValue).ThenBy(b => b.Name).ToList();
        // Null when the criterion has no descendant on the level, matching the filter
        // CriteriaAboveLevel applies.
        if (subs.Count == 0) return null;

        // A leaf under several selected subcriteria contributes once (first subcriterion wins).
        HashSet<int> assigned = new HashSet<int>();
        // The HashSet.Add filter runs inside ToDictionary, so subs order decides ownership: a
        // shared leaf counts only for the first subcriterion in subs order, which keeps each
        // alternative's total from double-counting it.
        Dictionary<int, List<int>> subLeaves = subs.ToDictionary(s => s.Id,
            s => LeafIdsUnder(byId, s.Id).Where(id => assigned.Add(id)).ToList());

        List<AlternativeContribution> alts = new List<AlternativeContribution>();
        foreach (AlternativeAnalysis alt in analysis.Alternatives)
        {
            // Only the first contribution per block is kept if an alternative lists a block twice;
            // later duplicates are ignored rather than summed.
            Dictionary<int, double> leafValues = alt.Contributions
                .GroupBy(c => c.BlockId).ToDictionary(g => g.Key, g => g.First().Value);
            ImmutableArray<ContributionSegment>.Builder segs = ImmutableArray.CreateBuilder<ContributionSegment>(subs.Count);
            double total = 0;
            foreach (ValnevikHBlock sub in subs)
            {
                double sum = 0;
                foreach (int leafId in subLeaves[sub.Id])
                    if (leafValues.TryGetValue(leafId, out double v)) sum += v;
                segs.Add(new ContributionSegment(sub.Id, sub.Name, sum));
                // Total is the sum of the segments only, so leaves under the criterion but outside
                // every subcriterion at this level are not counted.
                total += sum;
            }
            alts.Add(new AlternativeContribution(alt.AlternativeId, alt.Name, total, segs.ToImmutable()));
        }
        return new ContributionBreakdownResult(crit.Id, crit.Name, crit.Level, contributionLevel,
            LevelName(model, contributionLevel),
            subs.Select(s => (s.Id, s.Name)).ToImmutableArray(),
            alts.OrderByDescending(a => a.Total).ToImmutableArray());
    }

    private static string LevelName(ValnevikModel model, int level)
        => model.Levels.FirstOrDefault(l => l.Index == level)?.Name ?? "Level " + (level + 1).ToString(CultureInfo.InvariantCulture);

    /// <summary>Is there a descendant of <paramref name="rootId"/> (through CHILDREN edges) at exactly <paramref name="level"/>?</summary>
    private static bool HasDescendantAtLevel(IReadOnlyDictionary<int, ValnevikHBlock> byId, int rootId, int level)
    {
        HashSet<int> seen = new HashSet<int>();
        Stack<int> stack = new Stack<int>();
        foreach (ValnevikChildRef c in byId[rootId].Children) stack.Push(c.ChildBlockId);
        while (stack.Count > 0)
        {
            int id = stack.Pop();
            // The seen set stops shared children and cycles from being visited twice; child ids
            // missing from the map are skipped.
            if (!seen.Add(id) || !byId.TryGetValue(id, out ValnevikHBlock b)) continue;
            if (b.Level == level) return true;
            // Descent stops below the target level, since levels only grow downward along
            // children.
            if (b.Level < level) foreach (ValnevikChildRef c in b.Children) stack.Push(c.ChildBlockId);
        }
        return false;
    }

    /// <summary>Descendants of <paramref name="rootId"/> at exactly <paramref name="level"/>, descending through intermediate blocks.</summary>
    private static List<int> DescendantsAtLevel(IReadOnlyDictionary<int, ValnevikHBlock> byId, int rootId, int level)
    {
        List<int> found = new List<int>();
        HashSet<int> seen = new HashSet<int>();
        Stack<int> stack = new Stack<int>();
        foreach (ValnevikChildRef c in byId[rootId].Children) stack.Push(c.ChildBlockId);
        while (stack.Count > 0)
        {
            int id = stack.Pop();
            // Same traversal as HasDescendantAtLevel, but it collects every match instead of
            // returning on the first.
            if (!seen.Add(id) || !byId.TryGetValue(id, out ValnevikHBlock b)) continue;
            if (b.Level == level) found.Add(id);
            else if (b.Level < level) foreach (ValnevikChildRef c in b.Children) stack.Push(c.ChildBlockId);
        }
        return found;
    }

    /// <summary>Leaf blocks (no CHILDREN edges) under <paramref name="rootId"/>, inclusive — a leaf root is its own single contribution.</summary>
    private static List<int> LeafIdsUnder(IReadOnlyDictionary<int, ValnevikHBlock> byId, int rootId)
    {
        List<int> leaves = new List<int>();
        HashSet<int> seen = new HashSet<int>();
        Stack<int> stack = new Stack<int>();
        // The root itself is pushed, so a root with no children is returned as its own single
        // leaf.
        stack.Push(rootId);
        while (stack.Count > 0)
        {
            int id = stack.Pop();
            if (!seen.Add(id) || !byId.TryGetValue(id, out ValnevikHBlock b)) continue;
            if (b.Children.Length == 0) leaves.Add(id);
            else foreach (ValnevikChildRef c in b.Children) stack.Push(c.ChildBlockId);
        }
        return leaves;
    }
}
