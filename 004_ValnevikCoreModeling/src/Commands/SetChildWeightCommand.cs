/*
 * Overwrites the raw weight and P-vector of one child link under one parent block. Validation
 * gathers every problem it finds instead of stopping at the first one. Apply rebuilds the block
 * list immutably, replacing only the matching parent and its matching child entry.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace Valnevik.Core.Modeling.Commands;

/// <summary>
/// Set the P-vector weight of a specific child within a parent block (pairwise comparison input).
/// </summary>
public sealed record SetChildWeightCommand : ValnevikCommand
{
    public int ParentId { get; init; }
    public int ChildId { get; init; }
    public double RawWeight { get; init; }
    public double PVector { get; init; }

    public override string Description => $"Set weight for child {ChildId} under parent {ParentId} (Raw: {RawWeight}, PVector: {PVector})";

    public override CommandValidationResult Validate(ValnevikModel model)
    {
        var errors = new List<string>();

        var parent = model.Blocks.FirstOrDefault(b => b.Id == ParentId);
        if (parent == null) errors.Add($"Parent block {ParentId} does not exist.");

        var child = model.Blocks.FirstOrDefault(b => b.Id == ChildId);
        if (child == null) errors.Add($"Child block {ChildId} does not exist.");

        // Zero is allowed for both values; only negatives are rejected, and no upper bound is
        // checked.
        if (RawWeight < 0) errors.Add("RawWeight cannot be negative.");
        if (PVector < 0) errors.Add("PVector cannot be negative.");

        // This check runs only when the parent exists, because a block can exist without being
        // linked under this parent.
        if (parent != null && !parent.Children.Any(c => c.ChildBlockId == ChildId))
        {
            errors.Add($"Block {ChildId} is not currently a child of block {ParentId}.");
        }

        return errors.Count > 0
            ? CommandValidationResult.Failure(errors)
            : CommandValidationResult.Success();
    }

    public override ValnevikModel Apply(ValnevikModel model)
    {
        if (!CanApply(model)) throw new System.InvalidOperationException("Cannot apply SetChildWeightCommand");

        // Sibling weights are left as they are, so the parent's children are not renormalized and
        // their P-vectors need not sum to 1 afterwards.
        ImmutableArray<ValnevikHBlock> updatedBlocks = model.Blocks.Select(block =>
        {
            if (block.Id == ParentId)
            {
                var updatedChildren = block.Children.Select(child =>
                {
                    // Every child entry whose ChildBlockId matches is updated, not just the first.
                    return child.ChildBlockId == ChildId
                        ? child with { RawWeight = RawWeight, PVector = PVector }
                        : child;
                }).ToImmutableArray();

                return block with { Children = updatedChildren };
            }
            return block;
        }).ToImmutableArray();

        return WithUpdatedTimestamp(model with { Blocks = updatedBlocks });
    }
}
