using System.Collections.Immutable;

namespace Valnevik.Core.Modeling.Commands;

/// <summary>
/// Command to move a block (node or alternative) under a different parent.
/// Updates the parent's children reference.
/// </summary>
public sealed record ReparentBlockCommand : ValnevikCommand
{
    /// <summary>
    /// The ID of the block to move.
    /// </summary>
    public int BlockId { get; init; }

    /// <summary>
    /// The ID of the new parent block.
    /// </summary>
    public int NewParentId { get; init; }

    /// <summary>
    /// Optional new raw weight for the child under the new parent. If null, zero is used.
    /// </summary>
    public double? NewRawWeight { get; init; }

    /// <summary>
    /// Optional new P-Vector for the child under the new parent. If null, zero is used.
    /// </summary>
    public double? NewPVector { get; init; }

    /// <inheritdoc/>
    public override string Description => $"Reparent block {BlockId} under {NewParentId}";

    /// <inheritdoc/>
    public override CommandValidationResult Validate(ValnevikModel model)
    {
        var errors = new List<string>();

        // Check for self-parenting
        if (BlockId == NewParentId)
        {
            // The checks do not stop at the first failure, so one call can report several errors.
            errors.Add("A block cannot be reparented to itself.");
        }

        // Check if the target block exists
        var block = model.Blocks.FirstOrDefault(b => b.Id == BlockId);
        if (block == null)
        {
            errors.Add($"Block with ID {BlockId} does not exist.");
        }

        // Check if the new parent exists
        var newParentBlock = model.Blocks.FirstOrDefault(b => b.Id == NewParentId);
        if (newParentBlock == null)
        {
            errors.Add($"Parent block with ID {NewParentId} does not exist.");
        }

        // Check for hierarchy cycles
        if (block != null && newParentBlock != null)
        {
            // This runs only when both blocks exist, since the cycle check walks the model from
            // them.
            if (HierarchyValidator.WouldCreateCycle(model, BlockId, NewParentId))
            {
                errors.Add("Reparenting would create a cycle in the hierarchy.");
            }
        }

        return errors.Count > 0 ? CommandValidationResult.Failure(errors) : CommandValidationResult.Success();
    }

    /// <inheritdoc/>
    public override bool CanApply(ValnevikModel model)
    {
        // The whole of Validate runs, including the cycle check, so Apply re-checks against the
        // model it is given.
        return Validate(model).IsValid;
    }

    /// <inheritdoc/>
    public override ValnevikModel Apply(ValnevikModel model)
    {
        if (!CanApply(model))
            throw new InvalidOperationException("Cannot apply ReparentBlockCommand");

        // Remove the reference to the block ID from its current parent(s)
        ImmutableArray<ValnevikHBlock> blocksWithoutRef = model.Blocks
            .Select(b => b with
            {
                Children = b.Children.Where(c => c.ChildBlockId != BlockId).ToImmutableArray()
            })
            .ToImmutableArray();

        // Create or update the reference to the block ID in the new parent
        var newChildRef = new ValnevikChildRef(BlockId, NewRawWeight ?? 0, NewPVector ?? 0);
        
        // At this point BlockId is absent from every Children list, including the new parent's.
        // The block therefore ends up with exactly one parent. Its old weight and P-vector are
        // discarded: with NewRawWeight and NewPVector null, the ref is ValnevikChildRef(BlockId, 0, 0).
        ImmutableArray<ValnevikHBlock> blocks = blocksWithoutRef
            .Select(b =>
            {
                if (b.Id == NewParentId)
                {
                    // Check if reference already exists
                    var existing = b.Children.FirstOrDefault(c => c.ChildBlockId == BlockId);
                    if (existing != null)
                    {
                        return b with
                        {
                            Children = b.Children.Select(c => c.ChildBlockId == BlockId ? newChildRef : c).ToImmutableArray()
                        };
                    }

                    // The block is appended as the last child. Sibling weights under both the old
                    // and new parent are left unchanged.
                    return b with { Children = b.Children.Add(newChildRef) };
                }
                return b;
            })
            .ToImmutableArray();

        return WithUpdatedTimestamp(model with { Blocks = blocks });
    }
}
