/*
 * Renames one alternative by rebuilding the model's alternative list with the matching entry's
 * Name replaced by the trimmed NewName, returning a new model with an updated timestamp while the
 * given model is left as it was. Validate rejects a blank name or an unknown id.
 */
using System.Collections.Immutable;
using System.Linq;

namespace Valnevik.Core.Modeling.Commands;

/// <summary>
/// Renames an alternative.
/// </summary>
public sealed record UpdateAlternativeNameCommand : ValnevikCommand
{
    public int AlternativeId { get; init; }
    public string NewName { get; init; } = "";

    public override string Description => $"Rename alternative {AlternativeId} to '{NewName}'";

    public override CommandValidationResult Validate(ValnevikModel model)
    {
        if (string.IsNullOrWhiteSpace(NewName))
            return CommandValidationResult.Failure("Alternative name cannot be empty.");
        if (!model.Alternatives.Any(a => a.Id == AlternativeId))
            return CommandValidationResult.Failure($"Alternative with ID {AlternativeId} does not exist.");
        return CommandValidationResult.Success();
    }

    /// <summary>
    /// Throws InvalidOperationException when CanApply is false; every alternative with the id is
    /// renamed, and "  Pump A " is stored as "Pump A".
    /// </summary>
    public override ValnevikModel Apply(ValnevikModel model)
    {
        if (!CanApply(model))
            throw new System.InvalidOperationException("Cannot apply UpdateAlternativeNameCommand");

        var alternatives = model.Alternatives
            .Select(a => a.Id == AlternativeId ? a with { Name = NewName.Trim() } : a)
            .ToImmutableArray();

        return WithUpdatedTimestamp(model with { Alternatives = alternatives });
    }
}
