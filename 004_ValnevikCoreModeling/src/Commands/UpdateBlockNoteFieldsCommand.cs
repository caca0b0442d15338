/*
 * Replaces a block's note, question and XID in one step, returning a new model with the rebuilt
 * block list and an updated timestamp; only the block id is validated.
 */
using System.Collections.Immutable;
using System.Linq;

namespace Valnevik.Core.Modeling.Commands;

/// <summary>
/// Sets a block's note, question and XID together.
/// </summary>
public sealed record UpdateBlockNoteFieldsCommand : ValnevikCommand
{
    public int BlockId { get; init; }
    public string? NewNote { get; init; }
    public string? NewQuestion { get; init; }
    public string? NewXid { get; init; }

    public override string Description => $"Update note fields of block {BlockId}";

    public override CommandValidationResult Validate(ValnevikModel model)
    {
        if (!model.Blocks.Any(b => b.Id == BlockId))
            return CommandValidationResult.Failure($"Block {BlockId} does not exist.");
        return CommandValidationResult.Success();
    }

    /// <summary>
    /// All three fields are overwritten, so a null property clears that field, and a caller
    /// changing only one must pass the other two's current values.
    /// </summary>
    public override ValnevikModel Apply(ValnevikModel model)
    {
        if (!CanApply(model))
            throw new System.InvalidOperationException("Cannot apply UpdateBlockNoteFieldsCommand");

        var blocks = model.Blocks
            .Select(b => b.Id == BlockId ? b with { Note = NewNote, Question = NewQuestion, Xid = NewXid } : b)
            .ToImmutableArray();

        return WithUpdatedTimestamp(model with { Blocks = blocks });
    }
}
