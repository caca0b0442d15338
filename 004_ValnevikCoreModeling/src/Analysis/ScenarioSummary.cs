namespace Valnevik.Core.Modeling.Analysis;

/// <summary>One scenario's analysed state plus the convenience row for cross-scenario
/// comparison: the top-ranked alternative.</summary>
public sealed record ScenarioSummary(
    string Name,
    DecisionAnalysis Analysis,
    int TopAlternativeId,
    string TopAlternativeName,
    double TopScore);
