/*
 * Validates and applies a change of the child weights under one parent block. Validate checks that
 * the parent exists and has children, and that Weights names each child exactly once; pairwise
 * mode also needs a matrix with one row per weight. Apply turns either the pairwise matrix or the
 * raw weights into priorities, then copies them onto the parent's child links by block id. Apply
 * also rewrites the parent's weighting settings and refreshes the model timestamp.
 */
using System.Collections.Immutable;
using Valnevik.Core.Modeling;
using Valnevik.Core.Modeling.Support;

namespace Valnevik.Core.Modeling.Commands;

/// <summary>
/// Sets child weights for a parent (e.g. slider or pairwise matrix) and recomputes normalized weights.
/// Scale preset and mode are stored on the parent block.
/// </summary>
public sealed record SetParentChildrenWeightsCommand : ValnevikCommand
{
    public int ParentId { get; init; }
    public ValnevikChildWeightingMode WeightingMode { get; init; }
    public ValnevikParentWeightScalePreset ScalePreset { get; init; }
    /// <summary>Pairwise scale index when WeightingMode is PairwiseComparison.</summary>
    public int? PairwiseScaleIndex { get; init; }

    /// <summary>BlockId → raw weight.</summary>
    public ImmutableArray<(int BlockId, double RawWeight)> Weights { get; init; }

    /// <summary>Pairwise matrix [row][col].</summary>
    public ImmutableArray<ImmutableArray<int>>? PairwiseMatrix { get; init; }

    public override string Description => $"Set weights for children of block {ParentId}";

    public override CommandValidationResult Validate(ValnevikModel model)
    {
        var parent = model.Blocks.FirstOrDefault(b => b.Id == ParentId);
        if (parent == null)
            return CommandValidationResult.Failure($"Parent block {ParentId} does not exist.");

        if (parent.Children.Length == 0)
            return CommandValidationResult.Failure($"Block {ParentId} has no children to weight.");

        // This count check, the membership test and the duplicate test together require Weights to
        // name each child once; for children 5 and 7, [(5, a), (5, b)] passes the first two checks
        // and fails the third.
        if (Weights.Length != parent.Children.Length)
            return CommandValidationResult.Failure("Weight count does not match child count.");

        var childIds = parent.Children.Select(c => c.ChildBlockId).ToHashSet();
        foreach (var (blockId, _) in Weights)
        {
            if (!childIds.Contains(blockId))
                return CommandValidationResult.Failure($"Block {blockId} is not a child of {ParentId}.");
        }

        if (Weights.Select(w => w.BlockId).Distinct().Count() != Weights.Length)
            return CommandValidationResult.Failure("A child block is listed more than once in the weights.");

        // Only the number of matrix rows is compared with the weight count here.
        if (WeightingMode == ValnevikChildWeightingMode.PairwiseComparison &&
            (PairwiseMatrix == null ||
            PairwiseMatrix.Value.Length != Weights.Length))
            return CommandValidationResult.Failure("Pairwise matrix size does not match child count.");

        return CommandValidationResult.Success();
    }

    public override ValnevikModel Apply(ValnevikModel model)
    {
        if (!CanApply(model))
            throw new InvalidOperationException("Cannot apply SetParentChildrenWeightsCommand");

        IReadOnlyList<double> priorities;
        // Validation already ensures a pairwise matrix with one row per weight, so the extra null
        // and length checks only guard the pairwise branch; slider mode takes the raw-weight
        // branch.
        if (WeightingMode == ValnevikChildWeightingMode.PairwiseComparison &&
            PairwiseMatrix != null &&
            PairwiseMatrix.Value.Length > 0)
        {
            // Each row is copied to an int array so it can be passed as IReadOnlyList<int> to the
            // calculator.
            var rows = PairwiseMatrix.Value.Select(row => (IReadOnlyList<int>)row.ToArray()).ToArray();
            priorities = PairwiseWeightCalculator.ComputePrioritiesForSave(rows);
        }
        else
        {
            var raw = Weights.Select(w => w.RawWeight).ToList();
            priorities = ParentWeightCalculator.ComputePrioritiesForSave(raw);
        }

        // priorities[i] is read by the position i of the entry in Weights, and i is kept so the
        // matching matrix row can be found later. ToDictionary would throw on a repeated block id,
        // which validation rules out.
        var byId = Weights
            .Select((w, i) => (w.BlockId, w.RawWeight, P: priorities[i], i))
            .ToDictionary(x => x.BlockId);

        var blocks = model.Blocks.Select(block =>
        {
            if (block.Id != ParentId)
                return block;

            var newChildren = block.Children
                .Select(c =>
                {
                    // Weights holds each child's id, so this lookup finds an entry for every child
                    // link.
                    var row = byId[c.ChildBlockId];
                    ImmutableArray<int>? pr = null;
                    if (WeightingMode == ValnevikChildWeightingMode.PairwiseComparison &&
                        PairwiseMatrix != null &&
                        row.i < PairwiseMatrix.Value.Length)
                    {
                        // The row is chosen by the position of the child in Weights, not by its
                        // position in Children; with Weights [(7, …), (5, …)], child 7 gets matrix
                        // row 0.
                        pr = PairwiseMatrix.Value[row.i];
                    }

                    return c with
                    {
                        RawWeight = row.RawWeight,
                        PVector = row.P,
                        PairwiseRow = pr
                    };
                })
                .ToImmutableArray();

            // The with copy leaves the block in the input model unchanged.
            // The scale preset is replaced only in slider mode and is otherwise kept.
            var withParentSettings = block with { Children = newChildren,
            ParentWeightScalePreset =
                WeightingMode == ValnevikChildWeightingMode.SliderComparison
                    ? ScalePreset
                    : block.ParentWeightScalePreset,
            ChildWeightingMode = WeightingMode,
            ChildPairwiseScaleIndex =
                WeightingMode == ValnevikChildWeightingMode.PairwiseComparison
                    ? (int?)(PairwiseScaleIndex ?? 0)
                    : null };
            return withParentSettings;
        }).ToImmutableArray();

        // The new model shares every block except the parent with the input model.
        return WithUpdatedTimestamp(model with { Blocks = blocks });
    }
}
