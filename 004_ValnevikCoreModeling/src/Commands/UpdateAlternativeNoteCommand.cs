/*
 * Sets or clears one alternative's note by rebuilding the alternative list with Note replaced,
 * returning a new model with an updated timestamp. Any note text, null or blank included, is
 * accepted; only the alternative id is checked.
 */
using System.Collections.Immutable;
using System.Linq;

namespace Valnevik.Core.Modeling.Commands;

/// <summary>
/// Sets an alternative's note.
/// </summary>
public sealed record UpdateAlternativeNoteCommand : ValnevikCommand
{
    public int AlternativeId { get; init; }
    public string? NewNote { get; init; }

    public override string Description => $"Update note of alternative {AlternativeId}";

    public override CommandValidationResult Validate(ValnevikModel model)
    {
        if (!model.Alternatives.Any(a => a.Id == AlternativeId))
            return CommandValidationResult.Failure($"Alternative with ID {AlternativeId} does not exist.");
        return CommandValidationResult.Success();
    }

    /// <summary>
    /// NewNote is stored as given, not trimmed, and null clears the note; throws
    /// InvalidOperationException when CanApply is false.
    /// </summary>
    public override ValnevikModel Apply(ValnevikModel model)
    {
        if (!CanApply(model))
            throw new System.InvalidOperationException("Cannot apply UpdateAlternativeNoteCommand");

        var alternatives = model.Alternatives
            .Select(a => a.Id == AlternativeId ? a with { Note = NewNote } : a)
            .ToImmutableArray();

        return WithUpdatedTimestamp(model with { Alternatives = alternatives });
    }
}
