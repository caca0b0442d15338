/*
 * Builds the rows of a side-by-side contribution chart for one hierarchy level. Rows indexes
 * blocks by id, derives parents from the children lists via BuildParentMap, and groups
 * contributions per alternative and block. It emits a row for each block at the chosen level,
 * valued by the sum of leaf contributions that LeafIdsUnder finds below it. It then emits a row
 * for each leaf that IsSkipLeaf finds reaching that level without passing the level just below.
 * Row values are lambdas, evaluated per alternative only when asked.
 */
using System.Collections.Immutable;

namespace Valnevik.Core.Modeling.Analysis;

/// <summary>Side-by-side alternative overview for contribution charting.</summary>
public static class HeadToHeadBreakdown
{
    public static IReadOnlyList<ContributionLevelOption> Levels(ValnevikModel model) =>
        ContributionBreakdown.ContributionLevels(model);

    /// <summary>
    /// Rows for one charting level: each block at that level with the summed contributions of its leaves,
    /// followed by deeper leaves that skip the level directly below it.
    /// </summary>
    public static IReadOnlyList<HeadToHeadRow> Rows(ValnevikModel model, DecisionAnalysis analysis, int level)
    {
        // Levels start at 1, so a level below 1 or any missing input gives an empty list.
        if (model == null || model.Blocks.IsDefaultOrEmpty || analysis == null || level < 1)
        {
            return Array.Empty<HeadToHeadRow>();
        }

        // ToDictionary throws on duplicate block ids or duplicate alternative ids; when one block
        // has several contributions for an alternative, only the first value counts.
        var byId = model.Blocks.ToDictionary(b => b.Id);
        Dictionary<int, int> parentOf = BuildParentMap(model);

        var contribByAlt = analysis.Alternatives.ToDictionary(
            a => a.AlternativeId,
            a => a.Contributions.GroupBy(c => c.BlockId)
              .ToDictionary(g => g.Key, g => g.First().Value));

        // Unknown alternatives give 0, and leaves without a contribution add nothing; the leaves
        // under the block are walked again on every call.
        double ContribAt(int altId, int blockId)
        {
            if (!contribByAlt.TryGetValue(altId, out Dictionary<int, double> contributionsByBlock))
            {
                return 0;
            }

            double sum = 0;
            foreach (int lid in LeafIdsUnder(byId, blockId))
            {
                if (contributionsByBlock.TryGetValue(lid, out double v))
                {
                    sum += v;
                }
            }

            return sum;
        }

        var rows = new List<HeadToHeadRow>();
        var emittedBlockIds = new HashSet<int>();
        // Blocks with a positive VerticalPos come first in that order, the rest after them, with
        // ties broken by name.
        foreach (var block in model.Blocks.Where(b => b.Level == level)
                     .OrderBy(b => b.VerticalPos > 0 ? b.VerticalPos : int.MaxValue)
                     .ThenBy(b => b.Name))
        {
            rows.Add(new HeadToHeadRow(
                block.Id,
                block.Name,
                block.Level,
                true,
                altId => ContribAt(altId, block.Id)));
            emittedBlockIds.Add(block.Id);
        }

        foreach (LeafWeight leaf in analysis.Leaves)
        {
            if (!IsSkipLeaf(byId, parentOf, leaf.BlockId, level))
            {
                continue;
            }

            // Adding to the set also drops a leaf that appears twice in analysis.Leaves.
            if (!emittedBlockIds.Add(leaf.BlockId))
            {
                continue;
            }

            rows.Add(new HeadToHeadRow(
                leaf.BlockId,
                leaf.Name,
                leaf.Level,
                false,
                altId =>
                    contribByAlt.TryGetValue(altId, out Dictionary<int, double> m)
                    && m.TryGetValue(leaf.BlockId, out double v)
                        ? v
                        : 0.0));
        }

        return rows;
    }

    /// <summary>Leaf is deeper than chartLevel+1, lies under a block at chartLevel and has no ancestor at chartLevel+1.</summary>
    internal static bool IsSkipLeaf(
        IReadOnlyDictionary<int, ValnevikHBlock> byId,
        IReadOnlyDictionary<int, int> parentOf,
        int leafId,
        int level)
    {
        if (!byId.TryGetValue(leafId, out ValnevikHBlock leafBlock) || leafBlock.Level <= level + 1)
        {
            return false;
        }

        // Walks up one parent at a time; e.g. with level 1, a level-4 leaf whose chain runs level
        // 3 then level 1 returns true, while a chain running 3, 2, 1 returns false.
        int? cur = leafId;
        var sawLevelBelow = false;
        while (cur.HasValue)
        {
            // A block without a parent ends the walk before the level is met, so the leaf is not a
            // skip leaf.
            if (!parentOf.TryGetValue(cur.Value, out int pid))
            {
                break;
            }

            ValnevikHBlock p = byId[pid];
            if (p.Level == level + 1)
            {
                sawLevelBelow = true;
            }

            if (p.Level == level)
            {
                return !sawLevelBelow;
            }

            cur = pid;
        }

        return false;
    }

    private static Dictionary<int, int> BuildParentMap(ValnevikModel model)
    {
        var map = new Dictionary<int, int>();
        foreach (ValnevikHBlock block in model.Blocks)
        {
            foreach (ValnevikChildRef child in block.Children)
            {
                // A child listed under several parents keeps the parent that comes last in model
                // order.
                map[child.ChildBlockId] = block.Id;
            }
        }

        return map;
    }

    private static List<int> LeafIdsUnder(IReadOnlyDictionary<int, ValnevikHBlock> byId, int rootId)
    {
        var leaves = new List<int>();
        var seen = new HashSet<int>();
        var stack = new Stack<int>();
        stack.Push(rootId);
        while (stack.Count > 0)
        {
            int id = stack.Pop();
            // The seen set skips ids reached twice through shared children, and ids absent from
            // the model are ignored.
            if (!seen.Add(id) || !byId.TryGetValue(id, out ValnevikHBlock block))
            {
                continue;
            }

            // A block with no children counts as a leaf, the root included.
            if (block.Children.Length == 0)
            {
                leaves.Add(id);
                continue;
            }

            foreach (ValnevikChildRef c in block.Children)
            {
                stack.Push(c.ChildBlockId);
            }
        }

        return leaves;
    }
}
