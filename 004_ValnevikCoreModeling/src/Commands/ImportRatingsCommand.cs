/*
 * Merges incoming ratings into the model's ratings, keyed by criterion block and alternative. A
 * new rating replaces any existing rating for the same pair, and when the new one has no
 * uncertainty, the existing uncertainty is carried forward.
 */
using System;
using System.Collections.Immutable;
using System.Linq;

namespace Valnevik.Core.Modeling.Commands;

public sealed record ImportRatingsCommand : ValnevikCommand
{
    public ImmutableArray<ValnevikAlternativeRating> Ratings { get; init; } = ImmutableArray<ValnevikAlternativeRating>.Empty;

    public override string Description => $"Import {Ratings.Length} rating(s)";

    public override CommandValidationResult Validate(ValnevikModel model)
    {
        // Only an empty or default array is rejected; criterion and alternative ids are not
        // checked here.
        if (Ratings.IsDefaultOrEmpty || Ratings.Length == 0)
        {
            return CommandValidationResult.Failure(new[] { "No ratings to import." });
        }

        return CommandValidationResult.Success();
    }

    public override ValnevikModel Apply(ValnevikModel model)
    {
        if (!CanApply(model))
        {
            throw new InvalidOperationException("Cannot apply ImportRatingsCommand");
        }

        // ToDictionary throws if the model already holds two ratings for the same pair, so the
        // model must keep each pair unique.
        var existingLookup = model.Ratings.ToDictionary(
            r => (r.CriterionBlockId, r.AlternativeId),
            r => r);

        foreach (var newRating in Ratings)
        {
            var key = (newRating.CriterionBlockId, newRating.AlternativeId);
            
            // Keep existing uncertainty if new one is missing
            var uncertainty = newRating.Uncertainty;
            if (uncertainty == null && existingLookup.TryGetValue(key, out var existing))
            {
                uncertainty = existing.Uncertainty;
            }

            // Indexer assignment lets a later duplicate in Ratings overwrite an earlier one, and
            // that later rating inherits the earlier one's uncertainty if it has none.
            existingLookup[key] = newRating with { Uncertainty = uncertainty };
        }

        var updated = model with
        {
            Ratings = System.Collections.Immutable.ImmutableArray.ToImmutableArray(existingLookup.Values)
        };

        return WithUpdatedTimestamp(updated);
    }
}
