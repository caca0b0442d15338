/*
 * Moves an empty criteria level to another criteria position. It renumbers all levels to their new
 * list positions and sends every block through an old-to-new index map, so blocks follow their
 * levels.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace Valnevik.Core.Modeling.Commands;

/// <summary>
/// Move a decision level from one index to another.
/// </summary>
public sealed record MoveLevelCommand : ValnevikCommand
{
    public int From { get; init; }
    public int To { get; init; }

    public override string Description => $"Move level {From} to {To}";

    public override CommandValidationResult Validate(ValnevikModel model)
    {
        var n = model.Levels.Length;
        // The level at index 0 is the Goal, so both From and To must lie between 1 and count-1.
        if (From <= 0 || From >= n)
            return CommandValidationResult.Failure("Cannot move the Goal level (and source must be in range).");
        if (To <= 0 || To >= n)
            return CommandValidationResult.Failure("Target position must be a criteria level (not the Goal slot).");
        if (From == To)
            return CommandValidationResult.Failure("Source and target positions are the same.");
        if (model.Blocks.Any(b => b.Level == From))
            return CommandValidationResult.Failure("Only an empty level can be moved.");
        return CommandValidationResult.Success();
    }

    public override ValnevikModel Apply(ValnevikModel model)
    {
        if (!CanApply(model))
            throw new InvalidOperationException("Cannot apply MoveLevelCommand");

        // After sorting, list position and level order line up, so From and To are used as
        // positions in this list.
        var sorted = model.Levels.OrderBy(l => l.Index).ToList();
        var item = sorted[From];
        sorted.RemoveAt(From);
        sorted.Insert(To, item);

        // The map goes from each level's old Index to its new position. Example: levels 0, 1, 2, 3
        // with From 1 and To 3 give the order [0, 2, 3, 1]. Old 2 becomes 1, old 3 becomes 2 and
        // old 1 becomes 3.
        var map = new Dictionary<int, int>();
        for (int i = 0; i < sorted.Count; i++)
            map[sorted[i].Index] = i;

        var newLevels = sorted
            .Select((l, i) => l with { Index = i })
            .ToImmutableArray();

        var newBlocks = model.Blocks
            .Select(b => b with { Level = map[b.Level] })
            .ToImmutableArray();

        return WithUpdatedTimestamp(model with { Levels = newLevels, Blocks = newBlocks });
    }
}
