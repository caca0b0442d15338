/*
 * Turns one ratings-import plan into a single model change. Scale creations, assignments and bound
 * updates run first. Listed alternatives are then dropped along with their ratings, new
 * alternatives are appended, rating upserts are applied, and finally the listed rating keys are
 * cleared. Validate replays the scale steps on a working copy so each step sees the earlier ones.
 * Apply chains the same nested commands and then edits the alternative and rating arrays directly.
 * FromPlan builds the command from a RatingsImportPlan, turning its scale bound updates into
 * ScaleBoundSet entries.
 */
using Valnevik.Core.Modeling.Importers;

namespace Valnevik.Core.Modeling.Commands;

/// <summary>
/// Atomically applies a completed ratings-import plan: new scales
/// are created and assigned, scale bound updates are applied, removed
/// alternatives drop along with their ratings, new alternatives are added,
/// and the rating upserts/removals are applied — all as one undoable step.
/// </summary>
public sealed record ApplyRatingsImportCommand : ValnevikCommand
{
    public ImmutableArray<ValnevikAlternativeRating> RatingUpserts { get; init; }
        = ImmutableArray<ValnevikAlternativeRating>.Empty;

    public ImmutableArray<RatingKey> RatingRemovals { get; init; }
        = ImmutableArray<RatingKey>.Empty;

    public ImmutableArray<ValnevikAlternative> NewAlternatives { get; init; }
        = ImmutableArray<ValnevikAlternative>.Empty;

    public ImmutableArray<int> RemovedAlternativeIds { get; init; }
        = ImmutableArray<int>.Empty;

    public ImmutableArray<ScaleBoundSet> ScaleUpdates { get; init; }
        = ImmutableArray<ScaleBoundSet>.Empty;

    public override string Description
    {
        get
        {
            // Only non-empty groups are listed. For example, 5 upserts and 2 new alternatives give
            // "Import ratings: 5 rating(s), +2 alternative(s)".
            List<string> parts = [];

            if (RatingUpserts.Length > 0)
            {
                parts.Add($"{RatingUpserts.Length} rating(s)");
            }

            if (RatingRemovals.Length > 0)
            {
                parts.Add($"clear {RatingRemovals.Length}");
            }

            if (NewAlternatives.Length > 0)
            {
                parts.Add($"+{NewAlternatives.Length} alternative(s)");
            }

            if (RemovedAlternativeIds.Length > 0)
            {
                parts.Add($"-{RemovedAlternativeIds.Length} alternative(s)");
            }

            if (ScaleUpdates.Length > 0)
            {
                parts.Add($"{ScaleUpdates.Length} scale(s)");
            }

            return parts.Count == 0
                ? "Import ratings (no changes)"
                : "Import ratings: " + string.Join(", ", parts);
        }
    }

    public override CommandValidationResult Validate(ValnevikModel model)
    {
        List<string> errors = [];

        // Scale steps are validated against a model that already has the earlier steps applied.
        // This lets an assignment pass when its scale is created earlier in the same list;
        // checking against the original model would reject it.
        ValnevikModel working = model;

        foreach (ScaleBoundSet scale in ScaleUpdates)
        {
            if (scale.IsNew)
            {
                // This name fallback must match the one in Apply. A null name for index 3 becomes
                // "Scale 3".
                CreateNumericScaleCommand create = new()
                {
                    Index = scale.ScaleIndex,
                    Name = scale.NewName ?? $"Scale {scale.ScaleIndex}",
                    BestValue = scale.BestValue,
                    WorstValue = scale.WorstValue,
                };

                CommandValidationResult created = create.Validate(working);
                if (!created.IsValid)
                {
                    errors.AddRange(created.Errors);
                }
                else
                {
                    working = create.Apply(working);
                }

                // The assignment is still validated when creation failed, against a model without
                // the new scale, so that case can report a further error.
                AssignScaleCommand assign = new()
                {
                    BlockId = scale.LeafBlockId,
                    ScaleIndex = scale.ScaleIndex,
                    ScaleType = "Numeric",
                };

                CommandValidationResult assigned = assign.Validate(working);
                if (!assigned.IsValid)
                {
                    errors.AddRange(assigned.Errors);
                    continue;
                }

                working = assign.Apply(working);
            }
            else
            {
                UpdateNumericScaleCommand update = new()
                {
                    Index = scale.ScaleIndex,
                    BestValue = scale.BestValue,
                    WorstValue = scale.WorstValue,
                };

                CommandValidationResult updated = update.Validate(working);
                if (!updated.IsValid)
                {
                    errors.AddRange(updated.Errors);
                    continue;
                }

                working = update.Apply(working);
            }
        }

        HashSet<int> removed = RemovedAlternativeIds.ToHashSet();
        // Ids come from the original model minus the removed ones, so a new alternative may reuse
        // a removed id. HashSet.Add also catches duplicates inside NewAlternatives. For example,
        // existing {1,2,3}, removed {2} and new {2,4,4} accepts 2 and the first 4, and reports the
        // second 4.
        HashSet<int> survivingIds = model.Alternatives
            .Where(a => !removed.Contains(a.Id))
            .Select(a => a.Id)
            .ToHashSet();

        foreach (ValnevikAlternative alternative in NewAlternatives)
        {
            if (!survivingIds.Add(alternative.Id))
            {
                errors.Add($"New alternative id {alternative.Id} collides with an existing alternative.");
            }

            if (string.IsNullOrWhiteSpace(alternative.Name))
            {
                errors.Add("A new alternative has an empty name.");
            }
        }

        return errors.Count > 0
            ? CommandValidationResult.Failure(errors)
            : CommandValidationResult.Success();
    }

    public override ValnevikModel Apply(ValnevikModel model)
    {
        if (!CanApply(model))
        {
            throw new InvalidOperationException(
                $"Cannot apply {nameof(ApplyRatingsImportCommand)}");
        }

        // Each nested command runs on the previous result. AssignScaleCommand.Apply throws
        // InvalidOperationException when its own check fails.
        ValnevikModel current = model;

        foreach (ScaleBoundSet scale in ScaleUpdates)
        {
            if (scale.IsNew)
            {
                current = new CreateNumericScaleCommand
                {
                    Index = scale.ScaleIndex,
                    Name = scale.NewName ?? $"Scale {scale.ScaleIndex}",
                    BestValue = scale.BestValue,
                    WorstValue = scale.WorstValue,
                }.Apply(current);

                current = new AssignScaleCommand
                {
                    BlockId = scale.LeafBlockId,
                    ScaleIndex = scale.ScaleIndex,
                    ScaleType = "Numeric",
                }.Apply(current);
            }
            else
            {
                current = new UpdateNumericScaleCommand
                {
                    Index = scale.ScaleIndex,
                    BestValue = scale.BestValue,
                    WorstValue = scale.WorstValue,
                }.Apply(current);
            }
        }

        // IsDefaultOrEmpty covers a default array, whose Length would throw. Alternatives are
        // removed before new ones are added, so a reused id keeps the new alternative. Ratings of
        // removed alternatives are dropped in the same step.
        if (!RemovedAlternativeIds.IsDefaultOrEmpty && RemovedAlternativeIds.Length > 0)
        {
            HashSet<int> removed = RemovedAlternativeIds.ToHashSet();

            current = current with
            {
                Alternatives = current.Alternatives
                    .Where(a => !removed.Contains(a.Id))
                    .ToImmutableArray(),

                Ratings = current.Ratings.IsDefaultOrEmpty
                    ? current.Ratings
                    : current.Ratings
                        .Where(r => !removed.Contains(r.AlternativeId))
                        .ToImmutableArray(),
            };
        }

        // New alternatives are appended after the existing ones, in the order given.
        if (!NewAlternatives.IsDefaultOrEmpty && NewAlternatives.Length > 0)
        {
            current = current with
            {
                Alternatives = current.Alternatives.AddRange(NewAlternatives),
            };
        }

        // Upserts run after new alternatives are added, so ratings may refer to them.
        if (!RatingUpserts.IsDefaultOrEmpty && RatingUpserts.Length > 0)
        {
            current = new ImportRatingsCommand { Ratings = RatingUpserts }.Apply(current);
        }

        // Removals run after upserts, so a key present in both lists ends up with no rating. The
        // step is skipped when the model has no ratings.
        if (!RatingRemovals.IsDefaultOrEmpty && RatingRemovals.Length > 0
            && !current.Ratings.IsDefaultOrEmpty)
        {
            HashSet<RatingKey> removedKeys = RatingRemovals.ToHashSet();

            current = current with
            {
                Ratings = current.Ratings
                    .Where(r => !removedKeys.Contains(new RatingKey(r.CriterionBlockId, r.AlternativeId)))
                    .ToImmutableArray(),
            };
        }

        // The timestamp is set once, on the final result.
        return WithUpdatedTimestamp(current);
    }

    /// <summary>
    /// Rating and alternative arrays are passed through as given, and Apply guards them against
    /// being default. Scale updates are mapped field by field, with NewBest and NewWorst becoming
    /// the best and worst values. A default or empty list becomes Empty.
    /// </summary>
    public static ApplyRatingsImportCommand FromPlan(RatingsImportPlan plan) => new()
    {
        RatingUpserts = plan.RatingUpserts,
        RatingRemovals = plan.RatingRemovals,
        NewAlternatives = plan.NewAlternatives,
        RemovedAlternativeIds = plan.RemovedAlternativeIds,
        ScaleUpdates = plan.ScaleBoundUpdates.IsDefaultOrEmpty
            ? ImmutableArray<ScaleBoundSet>.Empty
            : plan.ScaleBoundUpdates.Select(u => new ScaleBoundSet(
                u.ScaleIndex, u.NewBest, u.NewWorst, u.IsNew, u.LeafBlockId, u.ScaleName))
                .ToImmutableArray(),
    };
}
