/*
 * Groups commands so they apply in list order as one undoable step, with a single timestamp update
 * on the final model.
 */
namespace Valnevik.Core.Modeling.Commands;

/// <summary>
/// Command that groups multiple commands into a single undoable operation.
/// </summary>
public sealed record BatchCommand : ValnevikCommand
{
    /// <summary>
    /// Commands to execute as a batch.
    /// </summary>
    public ImmutableArray<ValnevikCommand> Commands { get; init; }
        = ImmutableArray<ValnevikCommand>.Empty;

    /// <inheritdoc />
    public override string Description => $"Batch of {this.Commands.Length} commands";

    /// <inheritdoc />
    public override CommandValidationResult Validate(ValnevikModel model)
    {
        List<string> errors = [];

        // Every command is validated against the same input model, not against the results of
        // earlier commands. A command that relies on an earlier command's change therefore fails
        // here. Each error is prefixed with its command's description.
        foreach (ValnevikCommand cmd in this.Commands)
        {
            CommandValidationResult result = cmd.Validate(model);
            if (!result.IsValid)
            {
                errors.AddRange(result.Errors.Select(e => cmd.Description + ": " + e));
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
            throw new InvalidOperationException($"{nameof(BatchCommand)} cannot be applied.");
        }

        ValnevikModel current = model;
        // An empty batch returns the model with only its timestamp updated.
        foreach (ValnevikCommand cmd in this.Commands)
        {
            current = cmd.Apply(current);
        }

        return WithUpdatedTimestamp(current);
    }
}
