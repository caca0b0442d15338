/*
 * Immutable records carrying a contribution breakdown: the chosen criterion and level, the
 * criteria used as segments, and each alternative's total with its segments.
 */
using System.Collections.Immutable;

namespace Valnevik.Core.Modeling.Analysis;

public sealed record ContributionLevelOption(
    int LevelIndex,
    string Name
);

public sealed record ContributionCriterionOption(
    int BlockId,
    string Name,
    int Level,
    string Display
);

/// <summary>
/// Total is stored beside Segments; nothing in this record computes it from them or checks that the
/// two agree.
/// </summary>
public sealed record AlternativeContribution(
    int AlternativeId,
    string Name,
    double Total,
    ImmutableArray<ContributionSegment> Segments
);

public sealed record ContributionBreakdownResult(
    int CriterionBlockId,
    string CriterionName,
    int CriterionLevel,
    int ContributionLevel,
    string ContributionLevelName,
    ImmutableArray<(int BlockId, string Name)> SegmentCriteria,
    ImmutableArray<AlternativeContribution> Alternatives
);
