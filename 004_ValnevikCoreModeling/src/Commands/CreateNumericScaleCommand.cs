/*
 * Adds a numeric scale to a model. Validate collects errors for a blank name or for an existing
 * numeric scale with the same Index. Apply returns a copy with the new scale appended and the
 * timestamp refreshed.
 */
namespace Valnevik.Core.Modeling.Commands;

public sealed record CreateNumericScaleCommand : ValnevikCommand
{
    public int Index { get; init; }
    public string Name { get; init; } = string.Empty;
    public double BestValue { get; init; }
    public double WorstValue { get; init; }
    public string? Units { get; init; }

    public override string Description => $"Create Numeric Scale '{Name}'";

    public override CommandValidationResult Validate(ValnevikModel model)
    {
        var errors = new List<string>();

        if (string.IsNullOrWhiteSpace(Name))
        {
            errors.Add("Scale name cannot be empty.");
        }

        // Only numeric scales are checked, so a scale of another type with the same Index does not
        // block creation.
        var exists = model.Scales.Any(s => s.Index == Index && s is ValnevikNumericScale);
        if (exists)
        {
            errors.Add($"A Numeric scale with index {Index} already exists.");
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
            throw new InvalidOperationException("Cannot apply CreateNumericScaleCommand");
        }

        // Name is stored trimmed and a whitespace-only Units becomes null; BestValue and
        // WorstValue are copied without any ordering check.
        var scale = new ValnevikNumericScale
        {
            Index = Index,
            Name = Name.Trim(),
            BestValue = BestValue,
            WorstValue = WorstValue,
            Units = string.IsNullOrWhiteSpace(Units) ? null : Units.Trim()
        };

        return WithUpdatedTimestamp(model with
        {
            Scales = model.Scales.Add(scale)
        });
    }
}
