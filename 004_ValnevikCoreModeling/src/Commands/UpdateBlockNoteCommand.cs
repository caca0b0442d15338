/*
 * Sets or clears one block's note, returning a new model whose block list has that block's Note
 * replaced and an updated timestamp; only the block id is validated.
 */
using System.Collections.Immutable;
using System.Linq;

namespace Valnevik.Core.Modeling.Commands;

/// <summary>
/// Sets a block's note.
/// </summary>
public sealed record UpdateBlockNoteCommand : ValnevikCommand
{
    public int BlockId { get; init; }
    public string? NewNote { get; init; }

    public override string Description => $"Update note of block {BlockId}";

    public override CommandValidationResult Validate(ValnevikModel model)
    {
        if (!model.Blocks.Any(b => b.Id == BlockId))
            return CommandValidationResult.Failure($"Block {BlockId} does not exist.");
        return CommandValidationResult.Success();
    }

    /// <summary>
    /// NewNote is stored untrimmed and null clears it; throws InvalidOperationException when
    /// CanApply is false.
    /// </summary>
    public override ValnevikModel Apply(ValnevikModel model)
    {
        if (!CanApply(model))
            throw new System.InvalidOperationException("Cannot apply UpdateBlockNoteCommand");

        var blocks = model.Blocks
            .Select(b => b.Id == BlockId ? b with { Note = NewNote } : b)
            .ToImmutableArray();

        return WithUpdatedTimestamp(model with { Blocks = blocks });
    }
}
