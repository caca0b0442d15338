using System.Collections.Immutable;

namespace Valnevik.Core.Modeling.Commands;

/// <summary>
/// Command to reorder children of a parent block.
/// </summary>
public sealed record ReorderChildrenCommand : ValnevikCommand
{
    /// <summary>
    /// The ID of the parent whose children are being reordered.
    /// </summary>
    public int ParentId { get; init; }

    /// <summary>
    /// The new ordering of child IDs.
    /// This must contain all and only the current children.
    /// </summary>
    public ImmutableArray<int> NewOrder { get; init; } = ImmutableArray<int>.Empty;

    /// <inheritdoc/>
    public override string Description => $"Reorder children of block {ParentId}";

    /// <inheritdoc/>
    public override CommandValidationResult Validate(ValnevikModel model)
    {
        var errors = new List<string>();
        
        // A missing parent ends validation early because every later check reads its children.
        var parent = model.Blocks.FirstOrDefault(b => b.Id == ParentId);
        if (parent == null)
        {
            errors.Add($"Parent block {ParentId} does not exist.");
            return CommandValidationResult.Failure(errors);
        }

        var currentChildrenIds = parent.Children.Select(c => c.ChildBlockId).ToHashSet();

        // Check if new order contains valid children
        foreach (var id in NewOrder)
        {
            // An id that is not a current child is reported once per occurrence.
            if (!currentChildrenIds.Contains(id))
            {
                errors.Add($"Block {id} is not a child of {ParentId}.");
            }
        }

        // The new order must be a permutation of the existing children.
        if (NewOrder.Length != parent.Children.Length || NewOrder.Distinct().Count() != NewOrder.Length)
        {
            // This compares counts and rejects repeated ids.
            errors.Add("New order must contain exactly the same children as before (no additions or removals).");
        }

        return errors.Count > 0 ? CommandValidationResult.Failure(errors) : CommandValidationResult.Success();
    }

    /// <inheritdoc/>
    public override ValnevikModel Apply(ValnevikModel model)
    {
        if (!CanApply(model))
            throw new InvalidOperationException("Cannot apply ReorderChildrenCommand");

        // 1. Build a map of child weights to preserve them
        // 2. Clear and rebuild children list in new order
        
        var blocks = model.Blocks.Select(block =>
        {
            if (block.Id == ParentId)
            {
                // Existing child refs are moved as they are, so each keeps its weight and P-vector
                // and only the order changes. For example, [A(0.3), B(0.7)] with NewOrder [B, A]
                // becomes [B(0.7), A(0.3)]. ToDictionary throws if the parent lists the same child
                // twice.
                var weightMap = block.Children.ToDictionary(c => c.ChildBlockId);
                // The indexer throws for an id that is not among the children.
                var newChildren = NewOrder.Select(id => weightMap[id]).ToImmutableArray();
                return block with { Children = newChildren };
            }
            return block;
        }).ToImmutableArray();

        return WithUpdatedTimestamp(model with { Blocks = blocks });
    }
}
