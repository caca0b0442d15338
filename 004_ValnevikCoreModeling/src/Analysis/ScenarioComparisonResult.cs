using System.Collections.Immutable;

namespace Valnevik.Core.Modeling.Analysis;

/// <param name="Score">Score of the alternative under this scenario.</param>
/// <param name="Rank">Rank of the alternative within this scenario's ranking.</param>
public sealed record ScenarioAltScore(string ScenarioName, double Score, int Rank);

/// <summary>
/// A single alternative's placement under every compared scenario.
/// </summary>
public sealed record AlternativeScenarioRow(
    int AlternativeId,
    string Name,
    ImmutableArray<ScenarioAltScore> ByScenario);

/// <summary>
/// Result of a comparative multi-scenario evaluation: per-scenario rankings for each alternative,
/// together with the name of the baseline scenario. Pure data.
/// </summary>
public sealed record ScenarioComparisonResult(
    ImmutableArray<ScenarioSummary> Scenarios,
    ImmutableArray<AlternativeScenarioRow> Alternatives,
    string BaselineName)
{
    /// <summary>
    /// One shared instance built once. Its arrays are ImmutableArray.Empty rather than default, so
    /// they can be enumerated without throwing. BaselineName is "Baseline", although Scenarios is
    /// empty.
    /// </summary>
    public static ScenarioComparisonResult Empty { get; } = new(
        ImmutableArray<ScenarioSummary>.Empty,
        ImmutableArray<AlternativeScenarioRow>.Empty,
        "Baseline");
}
