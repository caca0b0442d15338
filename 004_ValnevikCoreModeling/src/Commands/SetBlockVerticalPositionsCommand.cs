using System.Collections.Immutable;

namespace Valnevik.Core.Modeling.Commands;

/// <summary>
/// Command to update the vertical ordering position of multiple blocks at once.
/// Ideal for drag-and-drop reordering of siblings.
/// </summary>
public sealed record SetBlockVerticalPositionsCommand : ValnevikCommand
{
    /// <summary>
    /// The IDs of the blocks to update.
    /// </summary>
    public ImmutableArray<int> BlockIds { get; init; } = ImmutableArray<int>.Empty;

    /// <summary>
    /// The new vertical positions matching the indices of BlockIds.
    /// </summary>
    public ImmutableArray<int> Positions { get; init; } = ImmutableArray<int>.Empty;

    /// <inheritdoc/>
    public override string Description => $"Reorder {BlockIds.Length} sibling(s)";

    /// <inheritdoc/>
    public override CommandValidationResult Validate(ValnevikModel model)
    {
        var errors = new List<string>();

        // Apply indexes Positions by the BlockIds index, so the two arrays must be the same
        // length.
        if (BlockIds.Length == 0 || BlockIds.Length != Positions.Length)
        {
            errors.Add("BlockIds and Positions must be non-empty parallel arrays.");
        }

        foreach (var id in BlockIds)
        {
            // Each missing id is reported separately rather than stopping at the first.
            if (!model.Blocks.Any(b => b.Id == id))
            {
                errors.Add($"Block {id} does not exist.");
            }
        }

        return errors.Count > 0 ? CommandValidationResult.Failure(errors) : CommandValidationResult.Success();
    }

    /// <inheritdoc/>
    public override ValnevikModel Apply(ValnevikModel model)
    {
        if (!CanApply(model))
            throw new InvalidOperationException("Cannot apply SetBlockVerticalPositionsCommand");

        var posById = new Dictionary<int, int>();
        for (int i = 0; i < BlockIds.Length; i++)
        {
            // The indexer overwrites instead of throwing, so for a duplicate id the last position
            // wins. For example, BlockIds [5,5] with Positions [1,2] gives block 5 position 2.
            posById[BlockIds[i]] = Positions[i];
        }

        var blocks = model.Blocks.Select(b =>
        {
            // Blocks not listed keep their VerticalPos. Positions are stored as given, with no
            // range or uniqueness check.
            if (!posById.TryGetValue(b.Id, out var pos)) return b;
            return b with { VerticalPos = pos };
        }).ToImmutableArray();

        return WithUpdatedTimestamp(model with { Blocks = blocks });
    }
}
