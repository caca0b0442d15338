/*
 * Gives one level, the Goal included, a new trimmed name and leaves blocks and other levels as
 * they are.
 */
using System.Collections.Immutable;
using System.Linq;

namespace Valnevik.Core.Modeling.Commands;

/// <summary>
/// Renames a level (including the Goal).
/// </summary>
public sealed record RenameLevelCommand : ValnevikCommand
{
    public int Index { get; init; }
    public string NewName { get; init; } = "";

    public override string Description => $"Rename level {Index} to '{NewName}'";

    public override CommandValidationResult Validate(ValnevikModel model)
    {
        if (string.IsNullOrWhiteSpace(NewName))
            return CommandValidationResult.Failure("Level name cannot be empty.");
        // Unlike the other level commands, index 0 is accepted here, so the Goal can be renamed.
        if (Index < 0 || Index >= model.Levels.Length)
            return CommandValidationResult.Failure("Level index is out of range.");
        return CommandValidationResult.Success();
    }

    public override ValnevikModel Apply(ValnevikModel model)
    {
        if (!CanApply(model))
            throw new System.InvalidOperationException("Cannot apply RenameLevelCommand");

        // The match is on each level's Index value, not its position in the array. Validation
        // already rejects blank names, so the trimmed name is never empty.
        var newLevels = model.Levels
            .Select(l => l.Index == Index ? l with { Name = NewName.Trim() } : l)
            .ToImmutableArray();

        return WithUpdatedTimestamp(model with { Levels = newLevels });
    }
}
