namespace Valnevik.Core.Modeling.Analysis;

/// <summary>One row in a head-to-head table — either a leaf criterion or an aggregated parent.
/// <see cref="ContributionOf"/> takes an alternative id and returns that alternative's
/// contribution for this row.</summary>
public sealed record HeadToHeadRow(
    int BlockId,
    string Name,
    int Level,
    bool IsAggregated,
    Func<int, double> ContributionOf);
