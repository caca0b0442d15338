/*
 * Records describing a planned scale import: one entry per scale with old and new bounds, plus
 * match counts and warning and error lists that the computed flags summarize.
 */
using System.Collections.Immutable;

namespace Valnevik.Core.Modeling.Importers;

public sealed record ScaleUpdatePlan(
    int ScaleIndex,
    string CriterionName,
    string NewName,
    string NewUnits,
    double NewBest,
    double NewWorst,
    double OldBest,
    double OldWorst,
    bool IsTighter,
    bool IsNew = false,
    int LeafBlockId = -1);

public sealed record ScalesImportPlan(
    ImmutableArray<ScaleUpdatePlan> ScaleUpdates,
    int MatchedCriteria,
    int CreatedScales,
    int SkippedRows,
    ImmutableArray<string> TighterBoundWarnings,
    ImmutableArray<string> Warnings,
    ImmutableArray<string> Errors)
{
    /// <summary>
    /// A default (uninitialized) Errors array also counts as success.
    /// </summary>
    public bool Success => Errors.IsDefaultOrEmpty || Errors.Length == 0;
    /// <summary>
    /// IsDefaultOrEmpty is checked first because reading Length on a default ImmutableArray throws.
    /// </summary>
    public bool HasTighter => !TighterBoundWarnings.IsDefaultOrEmpty && TighterBoundWarnings.Length > 0;
}
