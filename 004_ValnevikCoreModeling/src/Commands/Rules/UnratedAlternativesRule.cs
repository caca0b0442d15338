using System.Collections.Generic;
using Valnevik.Core.Modeling.Analysis;

namespace Valnevik.Core.Modeling.Commands.Rules;

/// <summary>
/// A Warning rule: flags models where some (leaf × alternative) cells have no rating recorded.
/// Unrated cells silently score 0 in the analysis, which can hide incomplete user input.
/// </summary>
public sealed class UnratedAlternativesRule : IModelRule
{
    public string Name => "UnratedAlternatives";

    public IEnumerable<ValidationIssue> Validate(ValnevikModel model)
    {
        (int missing, int total) = RatingCompleteness.ComputeModelTotals(model);

        // A model with no leaf×alternative cells has nothing to rate, so it raises no warning even
        // though missing is zero as well.
        if (total > 0 && missing > 0)
        {
            // All missing cells are reported as one warning with counts, for example "3 of 12".
            yield return new ValidationIssue(
                $"{missing} of {total} leaf×alternative ratings are missing — unrated cells score 0 in the analysis.",
                ValidationSeverity.Warning);
        }
    }
}
