using System.Collections.Immutable;

namespace Valnevik.Core.Modeling.Commands;

/// <summary>
/// Sets or updates a value function on a lowest-level criterion block (one with no sub-criteria).
/// Pass null to clear an existing value function.
/// </summary>
public sealed record SetValueFunctionCommand : ValnevikCommand
{
    /// <summary>The block ID of the lowest-level criterion to configure.</summary>
    public int BlockId { get; init; }

    /// <summary>The value function curve to set, or null to clear it.</summary>
    public ValnevikValueFunction? ValueFunction { get; init; }

    public override string Description =>
        ValueFunction != null
            ? $"Set {ValueFunction.Slope} value function on block {BlockId}"
            : $"Clear value function from block {BlockId}";

    /// <summary>
    /// Only the block's existence and its lack of children are checked; the curve itself is not
    /// inspected.
    /// </summary>
    public override CommandValidationResult Validate(ValnevikModel model)
    {
        var block = model.Blocks.FirstOrDefault(b => b.Id == BlockId);
        if (block == null)
            return CommandValidationResult.Failure($"Block {BlockId} does not exist.");

        // Any block with children is rejected, even when its value function is only being cleared.
        if (block.Children.Length > 0)
            return CommandValidationResult.Failure("Value functions can only be set on lowest-level criteria (a criterion with no sub-criteria).");

        return CommandValidationResult.Success();
    }

    public override ValnevikModel Apply(ValnevikModel model)
    {
        if (!CanApply(model))
            throw new InvalidOperationException("Cannot apply SetValueFunctionCommand");

        // A null ValueFunction clears the curve. All other blocks are reused as they are.
        var blocks = model.Blocks.Select(b =>
            b.Id != BlockId ? b : b with { ValueFunction = ValueFunction })
            .ToImmutableArray();

        return WithUpdatedTimestamp(model with { Blocks = blocks });
    }
}
