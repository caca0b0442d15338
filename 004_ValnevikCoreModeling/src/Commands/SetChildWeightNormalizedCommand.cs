/*
 * Sets one child's share under a parent and rescales its siblings so the parent's P-vectors sum to
 * 1. Validate checks only that the parent exists, that the child is linked under it, and that the
 * weight is not negative. Apply clamps the weight and writes each new value into both PVector and
 * RawWeight.
 */
using System.Collections.Immutable;
using System.Linq;

namespace Valnevik.Core.Modeling.Commands;

/// <summary>
/// Set the weight of a child within its parent, NORMALIZED to sum to 1.0 (H-criterion).
/// Redistributes remaining weight across siblings proportionally to their existing
/// weights.
/// </summary>
public sealed record SetChildWeightNormalizedCommand : ValnevikCommand
{
    public int ParentId { get; init; }
    public int ChildId { get; init; }
    public double NewWeight { get; init; }

    public override string Description =>
        $"Set weight of {ChildId} under {ParentId} to {NewWeight:F3} (renormalized)";

    public override CommandValidationResult Validate(ValnevikModel model)
    {
        var parent = model.Blocks.FirstOrDefault(b => b.Id == ParentId);
        if (parent == null)
            return CommandValidationResult.Failure($"Parent block {ParentId} does not exist.");

        if (!parent.Children.Any(c => c.ChildBlockId == ChildId))
            return CommandValidationResult.Failure(
                $"Block {ChildId} is not a child of block {ParentId}.");

        if (NewWeight < 0)
            return CommandValidationResult.Failure("Weight cannot be negative.");

        return CommandValidationResult.Success();
    }

    public override ValnevikModel Apply(ValnevikModel model)
    {
        if (!CanApply(model)) throw new System.InvalidOperationException("Cannot apply SetChildWeightNormalizedCommand");

        var parent = model.Blocks.First(b => b.Id == ParentId);
        // Validation allows values above 1, and the clamp caps them here: for example, 1.4 becomes
        // 1.0 and every sibling becomes 0.
        double w = System.Math.Clamp(NewWeight, 0.0, 1.0);

        var others = parent.Children.Where(c => c.ChildBlockId != ChildId).ToList();
        double sumOthers = others.Sum(c => c.PVector);
        bool soleChild = others.Count == 0;

        var newChildren = parent.Children.Select(c =>
        {
            double nv;
            // A sole child always gets 1.0, whatever weight was asked for. Otherwise the siblings
            // share 1 - w in proportion to their old P-vectors: with A=0.5, B=0.3, C=0.2 and A set
            // to 0.6, B becomes 0.3*0.4/0.5=0.24 and C becomes 0.16. If every sibling is at 0,
            // they split 1 - w equally instead.
            if (c.ChildBlockId == ChildId) nv = soleChild ? 1.0 : w;
            else if (sumOthers > 0) nv = c.PVector * (1.0 - w) / sumOthers;
            else nv = (1.0 - w) / others.Count;
            return c with { PVector = nv, RawWeight = nv };
        }).ToImmutableArray();

        var updatedBlocks = model.Blocks
            .Select(b => b.Id != ParentId ? b : b with { Children = newChildren })
            .ToImmutableArray();

        return WithUpdatedTimestamp(model with { Blocks = updatedBlocks });
    }
}
