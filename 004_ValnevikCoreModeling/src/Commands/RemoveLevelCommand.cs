using System.Collections.Immutable;
using System.Linq;

namespace Valnevik.Core.Modeling.Commands;

/// <summary>
/// Removes an empty decision level (no blocks may be assigned to it). The level
/// must be a criteria level; higher levels shift down by one to close the gap,
/// and every block on a higher level moves down with its level.
/// </summary>
public sealed record RemoveLevelCommand : ValnevikCommand
{
    public int Index { get; init; }

    public override string Description => $"Remove level {Index}";

    public override CommandValidationResult Validate(ValnevikModel model)
    {
        if (Index <= 0)
            return CommandValidationResult.Failure("Cannot remove the Goal level.");
        if (Index >= model.Levels.Length)
            return CommandValidationResult.Failure("Level index is out of range.");
        // A block left on the removed index would end up on the level that slides down into it.
        if (model.Blocks.Any(b => b.Level == Index))
            return CommandValidationResult.Failure("Only an empty level can be removed.");
        return CommandValidationResult.Success();
    }

    public override ValnevikModel Apply(ValnevikModel model)
    {
        if (!CanApply(model))
            throw new System.InvalidOperationException("Cannot apply RemoveLevelCommand");

        // Levels above Index close the gap: with levels 0–4, removing 2 turns old 3 and 4 into 2
        // and 3.
        var newLevels = model.Levels
            .Where(l => l.Index != Index)
            .Select(l => l.Index > Index ? l with { Index = l.Index - 1 } : l)
            .OrderBy(l => l.Index)
            .ToImmutableArray();

        // Blocks above Index drop by one to follow their levels.
        var newBlocks = model.Blocks
            .Select(b => b.Level > Index ? b with { Level = b.Level - 1 } : b)
            .ToImmutableArray();

        return WithUpdatedTimestamp(model with { Levels = newLevels, Blocks = newBlocks });
    }
}
