/*
 * Combines numeric scale bound updates with a rating import by handing the work to
 * UpdateNumericScaleCommand and ImportRatingsCommand. Both are validated against the incoming
 * model, then the scale updates are applied before the ratings. Each scale update is a tuple of
 * scale index, best value and worst value.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;

namespace Valnevik.Core.Modeling.Commands;

public sealed record ImportRatingsWithScaleUpdatesCommand : ValnevikCommand
{
    public ImmutableArray<ValnevikAlternativeRating> Ratings { get; init; } = ImmutableArray<ValnevikAlternativeRating>.Empty;
    public ImmutableArray<(int ScaleIndex, double BestValue, double WorstValue)> ScaleUpdates { get; init; } = ImmutableArray<(int, double, double)>.Empty;

    public override string Description => ScaleUpdates.IsDefaultOrEmpty || ScaleUpdates.Length == 0
        ? $"Import {Ratings.Length} rating(s)"
        : $"Import {Ratings.Length} rating(s) and update {ScaleUpdates.Length} scale bound(s)";

    /// <summary>
    /// Every scale update is validated against the original model, not the model after earlier
    /// updates, and all errors are pooled into one result.
    /// </summary>
    public override CommandValidationResult Validate(ValnevikModel model)
    {
        var errors = new List<string>();

        // An empty Ratings array fails here even when there are scale updates to apply.
        var ratingsCmd = new ImportRatingsCommand { Ratings = Ratings };
        var ratingsVal = ratingsCmd.Validate(model);
        if (!ratingsVal.IsValid)
        {
            errors.AddRange(ratingsVal.Errors);
        }

        foreach (var (scaleIndex, bestValue, worstValue) in ScaleUpdates)
        {
            var scaleCmd = new UpdateNumericScaleCommand
            {
                Index = scaleIndex,
                BestValue = bestValue,
                WorstValue = worstValue
            };
            var scaleVal = scaleCmd.Validate(model);
            if (!scaleVal.IsValid)
            {
                errors.AddRange(scaleVal.Errors);
            }
        }

        if (errors.Count > 0)
        {
            return CommandValidationResult.Failure(errors);
        }

        return CommandValidationResult.Success();
    }

    public override ValnevikModel Apply(ValnevikModel model)
    {
        if (!CanApply(model))
        {
            throw new InvalidOperationException("Cannot apply ImportRatingsWithScaleUpdatesCommand");
        }

        // Each nested Apply checks itself again and returns a new model; if one throws partway, no
        // result is returned.
        var currentModel = model;

        foreach (var (scaleIndex, bestValue, worstValue) in ScaleUpdates)
        {
            var scaleCmd = new UpdateNumericScaleCommand
            {
                Index = scaleIndex,
                BestValue = bestValue,
                WorstValue = worstValue
            };
            currentModel = scaleCmd.Apply(currentModel);
        }

        // Ratings go in after the bounds change, and the nested Apply sets the timestamp.
        var ratingsCmd = new ImportRatingsCommand { Ratings = Ratings };
        return ratingsCmd.Apply(currentModel);
    }
}
