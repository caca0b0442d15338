using System.Collections.Generic;
using System.Linq;

namespace Valnevik.Core.Modeling.Commands.Rules;

/// <summary>
/// Ensures exactly one block is at level 0 (the single overall goal).
/// Zero level-0 blocks or two or more level-0 blocks are both errors.
/// </summary>
public sealed class SingleGoalAtLevelZeroRule : IModelRule
{
    public string Name => "SingleGoalAtLevelZero";

    public IEnumerable<ValidationIssue> Validate(ValnevikModel model)
    {
        if (model.Levels.Length == 0)
        {
            yield return new ValidationIssue("Model has no levels defined.", ValidationSeverity.Error);
            // Stops here so that an empty level list is reported once, not again as a missing
            // goal.
            yield break;
        }

        // Only blocks at level 0 are counted; the blocks at other levels are not checked here.
        var level0Blocks = model.Blocks.Where(b => b.Level == 0).ToList();
        if (level0Blocks.Count == 0)
        {
            yield return new ValidationIssue("No goal block found at level 0. Every model requires exactly one top-level goal.", ValidationSeverity.Error);
        }
        else if (level0Blocks.Count > 1)
        {
            yield return new ValidationIssue(
                $"Multiple ({level0Blocks.Count}) blocks found at level 0. Only one overall goal is allowed.",
                ValidationSeverity.Error);
        }
    }
}
