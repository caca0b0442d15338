/*
 * Removes a scale picked by index plus a type word, and refuses when no scale matches both.
 * Validate and Apply use the same class-name matching.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace Valnevik.Core.Modeling.Commands;

public sealed record DeleteScaleCommand : ValnevikCommand
{
    public int Index { get; init; }
    public string ScaleType { get; init; } = ""; // "Numeric" or "Verbal"

    public override string Description => $"Delete {ScaleType} Scale {Index}";

    public override CommandValidationResult Validate(ValnevikModel model)
    {
        var errors = new List<string>();

        // The type is matched by class name with "Valnevik" and "Scale" removed, so ValnevikVerbalScale
        // compares as "Verbal"; the match is case-sensitive.
        var scaleToDelete = model.Scales.FirstOrDefault(s => s.Index == Index && s.GetType().Name.Replace("Valnevik", "").Replace("Scale", "") == ScaleType);

        // An unknown or misspelled ScaleType, such as "verbal" in lower case, fails here just as a
        // missing index does.
        if (scaleToDelete == null)
        {
            errors.Add($"No {ScaleType} scale with index {Index} exists.");
            return CommandValidationResult.Failure(errors);
        }

        return CommandValidationResult.Success();
    }

    public override ValnevikModel Apply(ValnevikModel model)
    {
        if (!CanApply(model))
        {
            throw new InvalidOperationException("Cannot apply DeleteScaleCommand");
        }

        // Keeps a scale unless both index and type match, so every matching scale is dropped, not
        // just the first. Scales of the other type with the same index stay.
        var scalesUpdated = model.Scales.Where(s => s.Index != Index || s.GetType().Name.Replace("Valnevik", "").Replace("Scale", "") != ScaleType).ToImmutableArray();

        var updated = model with
        {
            Scales = scalesUpdated
        };

        return WithUpdatedTimestamp(updated);
    }
}
