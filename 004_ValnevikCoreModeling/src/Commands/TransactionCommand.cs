using System.Collections.Immutable;

namespace Valnevik.Core.Modeling.Commands;

/// <summary>
/// Composite transaction command that groups multiple sub-commands into a single undo/redo step.
/// Either all sub-commands apply successfully, or none do. Useful for operations that must span
/// multiple blocks, such as redistributing weight across siblings when one weight changes.
/// </summary>
public sealed record TransactionCommand : ValnevikCommand
{
    /// <summary>
    /// The sub-commands to apply atomically.
    /// </summary>
    public ImmutableArray<ValnevikCommand> Commands { get; init; } = ImmutableArray<ValnevikCommand>.Empty;

    /// <summary>
    /// Human-readable operation name (e.g. "RedistributeWeights", "DistributeEqually").
    /// </summary>
    public string Name { get; init; } = "Transaction";

    public override string Description =>
        Commands.Length > 0
            ? $"{Name} ({Commands.Length} commands)"
            : Name;

    public override CommandValidationResult Validate(ValnevikModel model)
    {
        // An empty transaction is valid, and Apply then only refreshes the timestamp.
        if (Commands.Length == 0)
            return CommandValidationResult.Success();

        var errors = new List<string>();
        // Each sub-command is checked against the model left by the earlier ones, so it may rely
        // on their changes.
        var simulatedModel = model;
        foreach (var cmd in Commands)
        {
            var result = cmd.Validate(simulatedModel);
            // A failed command is skipped but checking goes on, so later errors may stem from it.
            if (!result.IsValid)
            {
                errors.AddRange(result.Errors.Select(e => $"[{cmd.Description}] {e}"));
            }
            else
            {
                try
                {
                    simulatedModel = cmd.Apply(simulatedModel);
                }
                catch (Exception ex)
                {
                    errors.Add($"[{cmd.Description}] Failed during dry-run apply: {ex.Message}");
                }
            }
        }
        return errors.Count == 0 ? CommandValidationResult.Success() : CommandValidationResult.Failure(errors);
    }

    public override ValnevikModel Apply(ValnevikModel model)
    {
        if (!CanApply(model))
            throw new InvalidOperationException($"Transaction '{Name}' cannot be applied.");

        var current = model;
        // If a sub-command throws, the exception escapes and no partial model is returned.
        foreach (var cmd in Commands)
            current = cmd.Apply(current);

        return WithUpdatedTimestamp(current);
    }
}
