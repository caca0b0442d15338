using System.Collections.Immutable;

namespace Valnevik.Core.Modeling.Analysis;

/// <summary>
/// Distribution d'un alternative sous incertitude.
/// </summary>
public sealed record UncertaintyResult(
    int AlternativeId,
    string Name,
    double Mean,
    double P5,
    double P95,
    double Min,
    double Max,
    double StdDev,
    ImmutableArray<double> Density);

/// <summary>
/// Result of a Monte-Carlo uncertainty analysis on scores.
/// </summary>
public sealed record UncertaintyAnalysis(
    double ScoreMin,
    double ScoreMax,
    int Bins,
    int Iterations,
    ImmutableArray<UncertaintyResult> Alternatives)
{
    /// <summary>
    /// One shared instance with no alternatives, zero bins and zero iterations; its score range
    /// still spans 0 to 1 instead of zero width.
    /// </summary>
    public static UncertaintyAnalysis Empty { get; } = new(
        0.0, 1.0, 0, 0, ImmutableArray<UncertaintyResult>.Empty);
}
