/*
 * Validates a new verbal scale's name and items against the model's existing scales, then adds it
 * to a copy of the model with a refreshed timestamp. Apply reruns Validate through CanApply, so
 * the two must stay in step.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace Valnevik.Core.Modeling.Commands;

public sealed record CreateVerbalScaleCommand : ValnevikCommand
{
    public int Index { get; init; }
    public string Name { get; init; } = string.Empty;
    public ImmutableArray<string> Items { get; init; } = ImmutableArray<string>.Empty;

    public override string Description => $"Create Verbal Scale '{Name}' with {Items.Length} items";

    /// <summary>
    /// Collects every failing check instead of stopping at the first, so callers see all problems
    /// at once.
    /// </summary>
    public override CommandValidationResult Validate(ValnevikModel model)
    {
        var errors = new List<string>();

        if (string.IsNullOrWhiteSpace(Name))
        {
            errors.Add("Scale name cannot be empty.");
        }

        if (Items.Length == 0)
        {
            errors.Add("A Verbal scale must have at least one item.");
        }

        // Only verbal scales are checked, so a numeric scale with the same index does not block
        // creation.
        if (model.Scales.Any(s => s.Index == Index && s is ValnevikVerbalScale))
        {
            errors.Add($"A Verbal scale with index {Index} already exists.");
        }

        // Uses ordinal string equality with no trimming, so "Low" and "low" both pass.
        if (Items.Distinct().Count() != Items.Length)
        {
            errors.Add("Verbal scale items must be unique.");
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
            throw new InvalidOperationException("Cannot apply CreateVerbalScaleCommand");
        }

        // The name is trimmed here, though Validate only rejects blank names, so " High " is
        // stored as "High".
        var newScale = new ValnevikVerbalScale
        {
            Index = Index,
            Name = Name.Trim(),
            Items = Items
        };

        var updated = model with
        {
            Scales = model.Scales.Add(newScale)
        };

        return WithUpdatedTimestamp(updated);
    }
}
