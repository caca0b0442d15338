using System.Collections.Immutable;

namespace Valnevik.Core.Modeling;

// === ValnevikNumericScale ===
// Immutable numeric scale with best/worst values.
public sealed record ValnevikNumericScale : ValnevikScale
{
    /// <summary>
    /// Nothing here requires BestValue to exceed WorstValue, so a scale where lower is better is
    /// allowed.
    /// </summary>
    public required double BestValue { get; init; }
    public required double WorstValue { get; init; }
    public string? Units { get; init; }
}

// === ValnevikVerbalScale ===
// Immutable verbal scale with items.
public sealed record ValnevikVerbalScale : ValnevikScale
{
    public required ImmutableArray<string> Items { get; init; }
}

// === ValnevikAlternative ===
// Immutable alternative reference.
public sealed record ValnevikAlternative(
    int Id,
    string Name,
    string? Note = null,
    double? Score = null,
    string? Xid = null);

// === ValnevikAlternativeRating ===
// Immutable alternative rating for a node.
public sealed record ValnevikAlternativeRating(
    int CriterionBlockId,
    int AlternativeId,
    double PVector,
    double RawWeight,
    ValnevikUncertainty? Uncertainty = null);

// === ValnevikUncertainty ===
// Probability distribution parameters.
public sealed record ValnevikUncertainty(
    ValnevikDistributionType Type,
    double Mean = 0,
    double StdDev = 0,
    double Lower = double.NaN,
    double Upper = double.NaN)
{
    /// <summary>
    /// NaN marks an absent bound, and Lower defaults to NaN. IsNaN is needed because NaN never
    /// compares equal to itself, so a check like Lower == double.NaN is always false.
    /// </summary>
    public bool HasLower => !double.IsNaN(Lower);
    public bool HasUpper => !double.IsNaN(Upper);
}

// === ValnevikScreeningRule ===
// Immutable screening rule: list of must-be conditions.
public sealed record ValnevikScreeningRule(
    string Name,
    ImmutableArray<ValnevikRuleClause> Clauses);

// === ValnevikRuleClause ===
// Single clause in a screening rule.
public sealed record ValnevikRuleClause(
    int CriterionBlockId,
    string CriterionName,
    bool MustBe,
    string Condition,
    double Value);
