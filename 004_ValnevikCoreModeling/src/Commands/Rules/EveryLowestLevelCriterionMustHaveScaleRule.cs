using System.Collections.Generic;
using System.Linq;

namespace Valnevik.Core.Modeling.Commands.Rules;

/// <summary>
/// A Warning rule: if the model has any criterion at the lowest level, verbal scales should be defined
/// so those criteria can be rated on a verbal scale. Not strictly an error because ratings can be numeric.
/// </summary>
public sealed class EveryLowestLevelCriterionMustHaveScaleRule : IModelRule
{
    public string Name => "EveryLowestLevelCriterionMustHaveScale";

    public IEnumerable<ValidationIssue> Validate(ValnevikModel model)
    {
        // With no levels this is -1, so no block matches and no warning is raised; the
        // missing-levels case is left to the goal rule.
        int lowestLevel = model.Levels.Length - 1;
        int lowestCount = model.Blocks.Count(b => b.Level == lowestLevel);
        // Any scale at all satisfies the rule; it does not check that each lowest-level criterion
        // is tied to a scale.
        if (lowestCount > 0 && model.Scales.Length == 0)
        {
            yield return new ValidationIssue(
                "Model has lowest-level criteria but no scales defined. Use CreateVerbalScaleCommand / scale commands to add rating scales.",
                ValidationSeverity.Warning);
        }
    }
}
