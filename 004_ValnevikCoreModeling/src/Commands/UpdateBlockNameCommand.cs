/*
 * Renames one block by rebuilding the model's block list with the matching entry's Name set to the
 * trimmed NewName, returning a new model with an updated timestamp. Validate rejects a blank name
 * or an unknown block id.
 */
using System.Collections.Immutable;
using System.Linq;

namespace Valnevik.Core.Modeling.Commands;

/// <summary>
/// Renames a block. The editor fills in PreviousName when it records the command.
/// </summary>
public sealed record UpdateBlockNameCommand : ValnevikCommand
{
    public int BlockId { get; init; }
    public string NewName { get; init; } = "";
    /// <summary>
    /// Carried on the command only; neither Validate nor Apply reads it.
    /// </summary>
    public string? PreviousName { get; init; }

    public override string Description => $"Rename block {BlockId} to '{NewName}'";

    public override CommandValidationResult Validate(ValnevikModel model)
    {
        if (string.IsNullOrWhiteSpace(NewName))
            return CommandValidationResult.Failure("Block name cannot be empty.");
        if (!model.Blocks.Any(b => b.Id == BlockId))
            return CommandValidationResult.Failure($"Block {BlockId} does not exist.");
        return CommandValidationResult.Success();
    }

    /// <summary>
    /// Throws InvalidOperationException when CanApply is false; other blocks are kept as they are.
    /// </summary>
    public override ValnevikModel Apply(ValnevikModel model)
    {
        if (!CanApply(model))
            throw new System.InvalidOperationException("Cannot apply UpdateBlockNameCommand");

        var blocks = model.Blocks
            .Select(b => b.Id == BlockId ? b with { Name = NewName.Trim() } : b)
            .ToImmutableArray();

        return WithUpdatedTimestamp(model with { Blocks = blocks });
    }
}
