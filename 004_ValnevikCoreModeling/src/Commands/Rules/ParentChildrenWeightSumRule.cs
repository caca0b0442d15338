using System;
using System.Collections.Generic;
using System.Linq;

namespace Valnevik.Core.Modeling.Commands.Rules;

/// <summary>
/// A Warning rule: child weights under any parent (in priority-vector space) should sum to ~1.0
/// if the parent has at least one child. Since priority vectors are normalized, we sum PVector, not RawWeight.
/// </summary>
public sealed class ParentChildrenWeightSumRule : IModelRule
{
    /// <summary>
    /// Allowed drift from 1.0 for rounding; for example, 0.3334 + 0.3333 + 0.3333 = 1.0 passes,
    /// while a sum of 0.998 is flagged.
    /// </summary>
    private const double SumTolerance = 0.001;

    public string Name => "ParentChildrenWeightSum";

    public IEnumerable<ValidationIssue> Validate(ValnevikModel model)
    {
        foreach (var block in model.Blocks)
        {
            // A childless block has nothing to sum, and without this skip its zero total would be
            // reported as an error.
            if (block.Children.Length == 0)
            {
                continue;
            }

            double vectorSum = block.Children.Sum(c => c.PVector);
            // A total at or below zero gets its own message and skips the sum check, so one block
            // never yields two warnings.
            if (vectorSum <= 0)
            {
                yield return new ValidationIssue(
                    $"Block '{block.Name}' ({block.Id}) has children with zero or negative total priority weight.",
                    ValidationSeverity.Warning);
                continue;
            }

            if (Math.Abs(vectorSum - 1.0) > SumTolerance)
            {
                yield return new ValidationIssue(
                    $"Block '{block.Name}' ({block.Id}) child PVectors sum to {vectorSum:F3} (expected ~1.0). Normalization may be needed.",
                    ValidationSeverity.Warning);
            }
        }
    }
}
