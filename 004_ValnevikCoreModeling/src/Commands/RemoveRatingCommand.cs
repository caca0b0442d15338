using System.Collections.Immutable;

namespace Valnevik.Core.Modeling.Commands;

/// <summary>
/// Command to clear a rating (provenance) for an alternative at a criterion leaf.
/// </summary>
public sealed record RemoveRatingCommand : ValnevikCommand
{
    /// <summary>
    /// The ID of the criterion (leaf) block.
    /// </summary>
    public int CriterionBlockId { get; init; }

    /// <summary>
    /// The ID of the alternative block.
    /// </summary>
    public int AlternativeId { get; init; }

    /// <inheritdoc/>
    public override string Description => $"Clear rating (criterion {CriterionBlockId}, alternative {AlternativeId})";

    /// <inheritdoc/>
    public override bool CanApply(ValnevikModel model)
    {
        // We don't require the rating to exist, as calling clear on a non-existent rating is a no-op.
        return true;
    }

    /// <inheritdoc/>
    public override ValnevikModel Apply(ValnevikModel model)
    {
        // A default ImmutableArray would throw on Where. Returning the same model keeps the old
        // timestamp.
        if (model.Ratings.IsDefaultOrEmpty) return model;

        var newRatings = model.Ratings.Where(r =>
            r.CriterionBlockId != CriterionBlockId || 
            r.AlternativeId != AlternativeId).ToImmutableArray();

        // Nothing matched, so clearing a missing rating leaves the model and timestamp unchanged.
        // Otherwise every matching entry is removed, duplicates included.
        if (newRatings.Length == model.Ratings.Length) return model;

        return WithUpdatedTimestamp(model with { Ratings = newRatings });
    }
}
