/*
 * Upserts one rating cell, keyed by criterion block id and alternative id, and returns a new model
 * with a refreshed timestamp. Apply copies each existing rating into a builder in order and swaps
 * in an updated copy of any match. If nothing matched, it appends a new rating at the end.
 * CanApply always returns true.
 */
using System.Collections.Immutable;

namespace Valnevik.Core.Modeling.Commands;

/// <summary>
/// Creates or replaces an alternative-by-criterion rating cell.
/// </summary>
public sealed record UpdateRatingCommand : ValnevikCommand
{
    /// <summary>
    /// Criterion block id.
    /// </summary>
    public int CriterionBlockId { get; init; }

    /// <summary>
    /// Alternative id.
    /// </summary>
    public int AlternativeId { get; init; }

    /// <summary>
    /// Raw or adjusted numeric input weight.
    /// </summary>
    public double RawWeight { get; init; }

    /// <summary>
    /// Optional direct priority vector component.
    /// </summary>
    public double? PVector { get; init; }

    /// <inheritdoc />
    public override string Description => $"Set rating (criterion {CriterionBlockId}, alternative {AlternativeId})";

    /// <inheritdoc />
    public override bool CanApply(ValnevikModel model) => true;

    /// <inheritdoc />
    public override ValnevikModel Apply(ValnevikModel model)
    {
        // The capacity is one for an empty or default list, otherwise the current count; an
        // appended rating simply grows the builder.
        var list = ImmutableArray.CreateBuilder<ValnevikAlternativeRating>(
            model.Ratings.IsDefaultOrEmpty ? 1 : model.Ratings.Length);

        var replaced = false;

        if (!model.Ratings.IsDefaultOrEmpty)
        {
            foreach (var r in model.Ratings)
            {
                // Every rating matching both ids is updated, and it keeps its position.
                if (r.CriterionBlockId == CriterionBlockId && r.AlternativeId == AlternativeId)
                {
                    // A null PVector keeps the rating's existing component, while RawWeight is
                    // always overwritten.
                    list.Add(r with
                    {
                        RawWeight = RawWeight,
                        PVector = PVector ?? r.PVector,
                    });
                    replaced = true;
                }
                else
                {
                    list.Add(r);
                }
            }
        }

        if (!replaced)
        {
            // A new cell takes a PVector of zero when none is given.
            list.Add(new ValnevikAlternativeRating(
                CriterionBlockId,
                AlternativeId,
                PVector ?? 0d,
                RawWeight,
                null));
        }

        var updated = model with { Ratings = list.ToImmutable() };
        return WithUpdatedTimestamp(updated);
    }
}
