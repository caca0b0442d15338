/*
 * Immutable result records: a list of leaf weights, plus, for each alternative, a score and its
 * per-criterion contributions.
 */
using System.Collections.Immutable;

namespace Valnevik.Core.Modeling.Analysis;

public sealed record LeafWeight(
    int BlockId,
    string Name,
    int Level,
    double GlobalWeight);

public sealed record CriterionContribution(
    int BlockId,
    string Name,
    double GlobalWeight,
    double Priority,
    double Value);

public sealed record AlternativeAnalysis(
    int AlternativeId,
    string Name,
    double Score,
    ImmutableArray<CriterionContribution> Contributions);

public sealed record DecisionAnalysis(
    ImmutableArray<LeafWeight> Leaves,
    ImmutableArray<AlternativeAnalysis> Alternatives)
{
    /// <summary>
    /// One shared instance whose arrays are Empty rather than default, so callers can enumerate
    /// Leaves and Alternatives without first checking IsDefault.
    /// </summary>
    public static DecisionAnalysis Empty { get; } =
        new(ImmutableArray<LeafWeight>.Empty, ImmutableArray<AlternativeAnalysis>.Empty);
}
