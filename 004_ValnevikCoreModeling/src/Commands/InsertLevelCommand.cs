/*
 * Adds a named level at a criteria position by moving every level and block at or above that
 * position up one index. It returns a new model with the new level list, the remapped blocks and a
 * refreshed timestamp.
 */
using System.Collections.Immutable;
using System.Linq;

namespace Valnevik.Core.Modeling.Commands;

/// <summary>
/// Inserts a new (empty) decision level at a criteria position (index ≥ 1).
/// </summary>
public sealed record InsertLevelCommand : ValnevikCommand
{
    public int Index { get; init; }
    public string Name { get; init; } = "New Level";

    public override string Description => $"Insert level '{Name}' at {Index}";

    public override CommandValidationResult Validate(ValnevikModel model)
    {
        if (string.IsNullOrWhiteSpace(Name))
            return CommandValidationResult.Failure("Level name cannot be empty.");
        if (Index <= 0)
            return CommandValidationResult.Failure("Cannot insert a level at or before the Goal level.");
        // An Index equal to the level count passes this check, so with indices 0 to count-1 the
        // new level can go after the last one.
        if (Index > model.Levels.Length)
            return CommandValidationResult.Failure("Level index is out of range.");
        return CommandValidationResult.Success();
    }

    public override ValnevikModel Apply(ValnevikModel model)
    {
        if (!CanApply(model))
            throw new System.InvalidOperationException("Cannot apply InsertLevelCommand");

        // Example: with levels 0, 1 and 2 and Index 1, old levels 1 and 2 become 2 and 3, the new
        // level takes 1, and OrderBy puts them back in index order.
        var newLevels = model.Levels
            .Select(l => l.Index < Index ? l : l with { Index = l.Index + 1 })
            .Append(new ValnevikLevel(Index, Name.Trim(), 0, 0))
            .OrderBy(l => l.Index)
            .ToImmutableArray();

        // Blocks use the same shift as their levels, so each block stays attached to the level it
        // was on before.
        var newBlocks = model.Blocks
            .Select(b => b.Level < Index ? b : b with { Level = b.Level + 1 })
            .ToImmutableArray();

        return WithUpdatedTimestamp(model with { Levels = newLevels, Blocks = newBlocks });
    }
}
