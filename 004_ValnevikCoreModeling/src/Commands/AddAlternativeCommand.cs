/*
 * Adding one alternative is handled as a command: Validate reports a blank name or an Id already
 * in use, and Apply builds a new model with the alternative appended, leaving the given model as
 * it was.
 */
using System.Collections.Immutable;

namespace Valnevik.Core.Modeling.Commands;

public sealed record AddAlternativeCommand : ValnevikCommand
{
    public int Id { get; init; }
    public string Name { get; init; } = string.Empty;
    public string? Note { get; init; }

    public override string Description => $"Add alternative '{Name}'";

    public override CommandValidationResult Validate(ValnevikModel model)
    {
        var errors = new List<string>();
        if (string.IsNullOrWhiteSpace(Name))
            errors.Add("Alternative name cannot be empty.");

        // Uniqueness is checked by Id alone, so two alternatives may share a name.
        if (model.Alternatives.Any(a => a.Id == Id))
            errors.Add($"An alternative with ID {Id} already exists.");

        return errors.Count > 0 ? CommandValidationResult.Failure(errors) : CommandValidationResult.Success();
    }

    public override ValnevikModel Apply(ValnevikModel model)
    {
        if (!CanApply(model))
            throw new InvalidOperationException("Cannot apply AddAlternativeCommand");

        // Only the stored name is trimmed, so "  Cost " is stored as "Cost".
        var newAlternative = new ValnevikAlternative(Id, Name.Trim(), Note);
        return WithUpdatedTimestamp(model with
        {
            Alternatives = model.Alternatives.Add(newAlternative)
        });
    }
}
