namespace Valnevik.Core.Modeling.Commands;

/// <summary>
/// Command to assign a scale to an existing criterion block.
/// </summary>
public sealed record AssignScaleCommand : ValnevikCommand
{
    /// <summary>
    /// The ID of the criterion block to assign the scale to.
    /// </summary>
    public int BlockId { get; init; }

    /// <summary>
    /// The index of the scale to assign. (negative to clear)
    /// </summary>
    public int ScaleIndex { get; init; }

    /// <summary>
    /// The type of scale (e.g. "Numeric").
    /// </summary>
    public string ScaleType { get; init; } = "Numeric";

    /// <summary>
    /// Only negative values clear the scale. Index 0 is an ordinary scale.
    /// </summary>
    private bool IsClear => ScaleIndex < 0;

    /// <inheritdoc />
    public override string Description =>
        IsClear
            ? $"Clear scale from block {BlockId}"
            : $"Assign scale {ScaleIndex} ({ScaleType}) to block {BlockId}";

    /// <inheritdoc />
    public override CommandValidationResult Validate(ValnevikModel model)
    {
        List<string> errors = [];

        ValnevikHBlock? targetBlock = model.Blocks.FirstOrDefault(b => b.Id == BlockId);
        if (targetBlock is null)
        {
            // This returns at once because every later check needs the block.
            return CommandValidationResult.Failure($"Block {BlockId} does not exist.");
        }

        // Check if block is a leaf
        if (targetBlock.Children.Length > 0)
        {
            errors.Add("Scales can only be assigned to lowest-level criteria (a criterion with no sub-criteria).");
        }

        // The type is matched by removing "Valnevik" and "Scale" from the runtime class name. For
        // example, ValnevikNumericScale becomes "Numeric". Renaming a scale class breaks this match.
        if (!IsClear)
        {
            // Check if scale exists
            if (!model.Scales.Any(s => s.Index == ScaleIndex && s.GetType().Name.Replace("Valnevik", "").Replace("Scale", "") == ScaleType))
            {
                errors.Add($"Scale of type {ScaleType} with index {ScaleIndex} does not exist.");
            }
        }

        return errors.Count > 0
            ? CommandValidationResult.Failure(errors)
            : CommandValidationResult.Success();
    }

    /// <inheritdoc />
    public override ValnevikModel Apply(ValnevikModel model)
    {
        if (!CanApply(model))
        {
            throw new InvalidOperationException($"Cannot apply {nameof(AssignScaleCommand)}");
        }

        ImmutableArray<ValnevikHBlock> updatedBlocks = model.Blocks.Select(b =>
        {
            if (b.Id == BlockId)
            {
                // Clearing resets both the index and the type to null, so a block never keeps only
                // one of them.
                return b with
                {
                    ScaleIndex = IsClear ? null : ScaleIndex,
                    ScaleType = IsClear ? null : ScaleType,
                };
            }
            return b;
        }).ToImmutableArray();

        return WithUpdatedTimestamp(model with { Blocks = updatedBlocks });
    }
}
