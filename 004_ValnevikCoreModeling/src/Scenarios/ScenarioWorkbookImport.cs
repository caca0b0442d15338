/*
 * Holds the result of reading a scenario workbook: the parsed rating sets with their warnings and
 * errors, plus derived success and cell-count values.
 */
using System.Collections.Immutable;
using System.Linq;

namespace Valnevik.Core.Modeling.Scenarios;

/// <summary>
/// Result of reading an Excel scenario workbook.
/// </summary>
public sealed record ScenarioWorkbookImport(
    ImmutableArray<ScenarioRatingSet> Scenarios,
    ImmutableArray<string> Warnings,
    ImmutableArray<string> Errors,
    string? SourceFileName = null)
{
    /// <summary>
    /// Needs no errors, whether default or empty, and at least one scenario; warnings alone never
    /// make it false.
    /// </summary>
    public bool Success =>
        Errors.IsDefaultOrEmpty && this.Scenarios.Length > 0;

    /// <summary>
    /// Adds up the ratings across all scenarios, so scenarios with 3 and 4 ratings give 7.
    /// </summary>
    public int TotalCells => this.Scenarios.Sum(s => s.Ratings.Length);
}
