using System.Collections.Immutable;

namespace Valnevik.Core.Modeling.Commands;

/// <summary>
/// Command to remove a block (node/alternative) from the hierarchy.
/// This removes the block and all its descendant nodes and alternatives recursively.
/// </summary>
public sealed record RemoveBlockCommand : ValnevikCommand, IReversibleCommand
{
    /// <summary>
    /// The ID of the block to remove.
    /// </summary>
    public int BlockId { get; init; }

    /// <inheritdoc/>
    public override string Description => $"Remove block {BlockId} and its children";

    /// <inheritdoc/>
    public override bool CanApply(ValnevikModel model)
    {
        return model.Blocks.Any(b => b.Id == BlockId);
    }

    /// <inheritdoc/>
    public override ValnevikModel Apply(ValnevikModel model)
    {
        if (!CanApply(model))
            throw new InvalidOperationException("Cannot apply RemoveBlockCommand");

        // Find all descendants to remove recursively
        var toRemove = GetAllDescendants(model, BlockId);
        // The root is added after the walk so the filter below drops it as well as every surviving
        // parent's reference to it.
        toRemove.Add(BlockId);

        // Remove references in parent blocks
        ImmutableArray<ValnevikHBlock> blocksWithRemovedRefs = model.Blocks
            .Where(b => !toRemove.Contains(b.Id))
            .Select(b => b with
            {
                Children = b.Children.Where(c => !toRemove.Contains(c.ChildBlockId)).ToImmutableArray()
            })
            .ToImmutableArray();

        // The ratings of the removed criteria go with them.
        return WithUpdatedTimestamp(model with
        {
            Blocks = blocksWithRemovedRefs,
            Ratings = model.Ratings.Where(r => !toRemove.Contains(r.CriterionBlockId)).ToImmutableArray()
        });
    }

    /// <inheritdoc/>
    public ValnevikCommand GetInverse()
    {
        // Removing a block deletes its entire subtree; restoring it would require restoring
        // all the removed blocks and references.
        throw new NotSupportedException(
            "Inverse command for RemoveBlockCommand is not yet implemented. " +
            "Falling back to snapshot-based undo is recommended.");
    }

    /// <summary>
    /// Collects every block reachable through Children, depth-first. The result set doubles as the
    /// visited set, so a child shared by several parents, or a cycle, is pushed only once and the
    /// loop ends.
    /// </summary>
    private static HashSet<int> GetAllDescendants(ValnevikModel model, int blockId)
    {
        var result = new HashSet<int>();
        var queue = new Stack<int>();
        queue.Push(blockId);

        while (queue.Count > 0)
        {
            var current = queue.Pop();
            var block = model.Blocks.FirstOrDefault(b => b.Id == current);
            // A child id with no matching block is still added to the result; it just has no
            // children to follow.
            if (block != null)
            {
                foreach (var child in block.Children)
                {
                    if (!result.Contains(child.ChildBlockId))
                    {
                        result.Add(child.ChildBlockId);
                        queue.Push(child.ChildBlockId);
                    }
                }
            }
        }

        return result;
    }
}
