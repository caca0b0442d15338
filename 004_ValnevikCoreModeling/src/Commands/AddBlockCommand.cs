/*
 * Adds a new block to an immutable model, attaches it as a weighted child of an existing parent
 * unless ParentId is -1, and extends the level list so that the block's level exists. Apply checks
 * CanApply first and throws if it fails, then returns the result stamped through
 * WithUpdatedTimestamp; GetInverse pairs it with removing the same id.
 */
using System.Collections.Immutable;
using Valnevik.Core.Modeling.Support;

namespace Valnevik.Core.Modeling.Commands;

public sealed record AddBlockCommand : ValnevikCommand, IReversibleCommand
{
    public int Id { get; init; }
    public string Name { get; init; } = string.Empty;
    public int ParentId { get; init; }
    public int Level { get; init; }
    public int VerticalPos { get; init; }
    public string Note { get; init; }
    public double RawWeight { get; init; }
    public double PVector { get; init; }

    public override string Description => $"Add block '{Name}' under parent {ParentId}";

    public override bool CanApply(ValnevikModel model)
    {
        if (string.IsNullOrWhiteSpace(Name)) return false;
        if (model.Blocks.Any(b => b.Id == Id)) return false;
        // A ParentId of -1 marks a root block, so no existing parent is required.
        if (!model.Blocks.Any(b => b.Id == ParentId) && ParentId != -1) return false;
        return true;
    }

    public override ValnevikModel Apply(ValnevikModel model)
    {
        if (!CanApply(model))
            throw new InvalidOperationException("Cannot apply AddBlockCommand");
        
        var newBlock = new ValnevikHBlock(
            Id: Id,
            Name: Name.Trim(),
            Level: Level,
            VerticalPos: VerticalPos,
            Note: Note,
            Children: ImmutableArray<ValnevikChildRef>.Empty
        );
        
        var updatedBlocks = model.Blocks.Add(newBlock);
        
        if (ParentId != -1)
        {
            // Only the matching parent gets the new child reference carrying RawWeight and
            // PVector, and the new block starts with no children.
            updatedBlocks = updatedBlocks.Select(b =>
            {
                if (b.Id == ParentId)
                {
                    var newChild = new ValnevikChildRef(Id, RawWeight, PVector);
                    return b with { Children = b.Children.Add(newChild) };
                }
                return b;
            }).ToImmutableArray();
        }
        
        var levels = model.Levels;
        // Pads missing levels with default entries, e.g. two levels and Level 4 adds indices 2, 3
        // and 4.
        while (levels.Length <= Level)
        {
            var idx = levels.Length;
            levels = levels.Add(new ValnevikLevel(idx, $"Level {idx}", 0, 0));
        }
        
        var updatedModel = model with { Blocks = updatedBlocks, Levels = levels };
        return WithUpdatedTimestamp(updatedModel);
    }

    public ValnevikCommand GetInverse() => new RemoveBlockCommand { BlockId = Id };
}
