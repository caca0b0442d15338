/*
 * Renames the model to the trimmed NewName, returning a new model with an updated timestamp; a
 * blank name fails validation, and Apply throws InvalidOperationException when CanApply is false.
 */
namespace Valnevik.Core.Modeling.Commands;

/// <summary>
/// Renames the model.
/// </summary>
public sealed record UpdateModelNameCommand : ValnevikCommand
{
    public string NewName { get; init; } = "";

    public override string Description => $"Rename model to '{NewName}'";

    public override CommandValidationResult Validate(ValnevikModel model)
    {
        if (string.IsNullOrWhiteSpace(NewName))
            return CommandValidationResult.Failure("Model name cannot be empty.");
        return CommandValidationResult.Success();
    }

    /// <summary>
    /// Trimming happens here, so "  Plan B " becomes "Plan B".
    /// </summary>
    public override ValnevikModel Apply(ValnevikModel model)
    {
        if (!CanApply(model))
            throw new System.InvalidOperationException("Cannot apply UpdateModelNameCommand");

        return WithUpdatedTimestamp(model with { Name = NewName.Trim() });
    }
}
