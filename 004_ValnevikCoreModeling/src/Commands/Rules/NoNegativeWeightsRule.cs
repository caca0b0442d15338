using System.Collections.Generic;

namespace Valnevik.Core.Modeling.Commands.Rules;

/// <summary>
/// Ensures no child reference carries a negative <see cref="ValnevikChildRef.RawWeight"/> or
/// <see cref="ValnevikChildRef.PVector"/>. Negative weights make no mathematical or practical sense
/// in an AHP priority model and may produce misleading analysis results.
/// </summary>
public sealed class NoNegativeWeightsRule : IModelRule
{
    public string Name => "NoNegativeWeights";

    public IEnumerable<ValidationIssue> Validate(ValnevikModel model)
    {
        // Every block is visited, including those with no children, which simply produce nothing.
        foreach (ValnevikHBlock block in model.Blocks)
        {
            foreach (ValnevikChildRef child in block.Children)
            {
                // Each field is checked on its own, so one child with both values negative yields
                // two errors.
                if (child.RawWeight < 0)
                {
                    yield return new ValidationIssue(
                        $"Block {block.Id} has negative RawWeight for child {child.ChildBlockId}.",
                        ValidationSeverity.Error);
                }

                if (child.PVector < 0)
                {
                    yield return new ValidationIssue(
                        $"Block {block.Id} has negative PVector for child {child.ChildBlockId}.",
                        ValidationSeverity.Error);
                }
            }
        }
    }
}
