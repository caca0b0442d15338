using System.Collections.Immutable;

namespace Valnevik.Core.Modeling.Commands;

/// <summary>
/// Updates bounds/name/units of an existing numeric scale by index.
/// </summary>
public sealed record UpdateNumericScaleCommand : ValnevikCommand
{
    /// <summary>
    /// One-based index of the numeric scale to update.
    /// </summary>
    public int Index { get; init; }

    /// <summary>
    /// New Best value.
    /// </summary>
    public double BestValue { get; init; }

    /// <summary>
    /// New Worst value.
    /// </summary>
    public double WorstValue { get; init; }

    /// <summary>
    /// Optional new name.
    /// </summary>
    public string? Name { get; init; }

    /// <summary>
    /// Optional new units.
    /// </summary>
    public string? Units { get; init; }

    /// <inheritdoc />
    public override string Description => $"Update numeric scale {Index}";

    /// <inheritdoc />
    public override CommandValidationResult Validate(ValnevikModel model)
    {
        // Only numeric scales are searched, so another scale kind with the same Index does not
        // count as a match.
        var exists = model.Scales.OfType<ValnevikNumericScale>().FirstOrDefault(s => s.Index == Index);
        if (exists is null)
        {
            return CommandValidationResult.Failure($"No numeric scale with index {Index}.");
        }

        // Best may be above or below Worst, since no order is required. NaN and equal bounds are
        // rejected, but infinities are not.
        if (double.IsNaN(BestValue) || double.IsNaN(WorstValue) || BestValue == WorstValue)
        {
            return CommandValidationResult.Failure("Best and Worst must be distinct numbers.");
        }

        return CommandValidationResult.Success();
    }

    /// <inheritdoc />
    public override ValnevikModel Apply(ValnevikModel model)
    {
        // Throws rather than returning the model unchanged, so callers check CanApply first.
        if (!CanApply(model))
        {
            throw new InvalidOperationException("Cannot apply UpdateNumericScaleCommand");
        }

        // Every numeric scale whose Index matches is updated, and the scale order is kept.
        var newScales = model.Scales
            .Select(ApplyToScale)
            .ToImmutableArray();

        var updated = model with
        {
            Scales = newScales,
        };

        return WithUpdatedTimestamp(updated);
    }

    private ValnevikScale ApplyToScale(ValnevikScale s)
    {
        if (s is not ValnevikNumericScale ns || ns.Index != Index)
        {
            return s;
        }

        // The bounds are always replaced. A null Name or Units keeps the current value, so neither
        // can be cleared to null here.
        return ns with
        {
            BestValue = BestValue,
            WorstValue = WorstValue,
            Name = Name ?? ns.Name,
            Units = Units ?? ns.Units,
        };
    }
}
