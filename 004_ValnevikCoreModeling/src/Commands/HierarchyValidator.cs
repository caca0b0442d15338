using System.Linq;
using Valnevik.Core.Modeling;

namespace Valnevik.Core.Modeling.Commands;

public static class HierarchyValidator
{
    /// <summary>
    /// Builds a reverse index mapping a child block id to its parent block id.
    /// 构建从子级区块 ID 到父级区块 ID 的反向索引映射。
    /// </summary>
    public static System.Collections.Generic.Dictionary<int, int> BuildParentMap(ValnevikModel model)
    {
        var map = new System.Collections.Generic.Dictionary<int, int>();
        foreach (var block in model.Blocks)
        {
            foreach (var child in block.Children)
            {
                // The indexer overwrites rather than throws, so a child listed under several
                // blocks maps to whichever parent is enumerated last.
                map[child.ChildBlockId] = block.Id;
            }
        }
        return map;
    }

    /// <summary>
    /// Checks if assigning proposedParentId to blockId would create a cycle in the hierarchy.
    /// 检查将 proposedParentId 分配给 blockId 是否会在层级结构中创建循环。
    /// </summary>
    public static bool WouldCreateCycle(ValnevikModel model, int blockId, int proposedParentId)
    {
        // Edge case: block cannot be its own parent
        if (blockId == proposedParentId) return true;

        var parentMap = BuildParentMap(model);
        // Guards the walk against a loop already present in the model, so the loop always
        // terminates.
        var visited = new System.Collections.Generic.HashSet<int>();
        // Example: with 5 under 3 and 3 under 1, moving 1 under 5 walks 5, 3, 1, reaches blockId
        // and reports a cycle.
        int current = proposedParentId;

        // Walk up the ancestry chain
        while (current != -1 && !visited.Contains(current))
        {
            visited.Add(current);
            
            if (current == blockId)
            {
                // Found blockId further up the chain -> cycle
                return true;
            }

            // Move up to the parent
            if (!parentMap.TryGetValue(current, out int parent))
            {
                // Reached root
                break;
            }
            current = parent;
        }

        // Also reached when the walk meets an existing loop that does not contain blockId.
        return false;
    }

    /// <summary>
    /// Collects all descendant block IDs of a given block recursively.
    /// 递归收集给定区块的所有子孙 ID。
    /// </summary>
    public static System.Collections.Generic.HashSet<int> GetAllDescendants(ValnevikModel model, int blockId)
    {
        var descendants = new System.Collections.Generic.HashSet<int>();
        var stack = new System.Collections.Generic.Stack<int>();
        stack.Push(blockId);

        while (stack.Count > 0)
        {
            var current = stack.Pop();
            // The starting block itself is always included in the result.
            descendants.Add(current);

            // A linear scan per popped id, so cost grows with block count times descendants.
            var block = model.Blocks.FirstOrDefault(b => b.Id == current);
            if (block != null)
            {
                foreach (var child in block.Children)
                {
                    if (!descendants.Contains(child.ChildBlockId))
                    {
                        stack.Push(child.ChildBlockId);
                    }
                }
            }
        }

        return descendants;
    }
}
