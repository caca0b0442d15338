/*
 * Builds a command that writes one uncertainty value, or null to clear it, onto every rating of a
 * single criterion, leaving ratings of other criteria untouched.
 */
using System.Collections.Immutable;
using System.Linq;

namespace Valnevik.Core.Modeling.Commands;

/// <summary>
/// Set or clear uncertainty on ALL AlternativeRatings for one criterion.
/// </summary>
public sealed record SetBulkUncertaintyCommand : ValnevikCommand
{
    public int CriterionBlockId { get; init; }

    /// <summary>Null = remove uncertainty from all ratings of this criterion.</summary>
    public ValnevikUncertainty? Uncertainty { get; init; }

    public override string Description =>
        Uncertainty == null
            ? $"Clear uncertainty on all alternatives for criterion {CriterionBlockId}"
            : $"Set {Uncertainty.Type} uncertainty on all alternatives for criterion {CriterionBlockId}";

    public override CommandValidationResult Validate(ValnevikModel model)
    {
        // At least one rating must reference the criterion, otherwise the bulk update would change
        // nothing, so validation fails.
        if (!model.Ratings.Any(r => r.CriterionBlockId == CriterionBlockId))
            return CommandValidationResult.Failure(
                $"No ratings exist for criterion {CriterionBlockId} — rate alternatives first.");

        return CommandValidationResult.Success();
    }

    public override ValnevikModel Apply(ValnevikModel model)
    {
        // Apply refuses to run unless CanApply accepts the model, so callers should validate
        // first.
        if (!CanApply(model)) throw new System.InvalidOperationException("Cannot apply SetBulkUncertaintyCommand");

        // Rating order is preserved: each matching rating is replaced by a copy carrying the new
        // uncertainty, and all others pass through as the same instance.
        ImmutableArray<ValnevikAlternativeRating> updated = model.Ratings
            .Select(r => r.CriterionBlockId != CriterionBlockId ? r : r with { Uncertainty = Uncertainty })
            .ToImmutableArray();

        return WithUpdatedTimestamp(model with { Ratings = updated });
    }
}
