namespace Valnevik.Core.Modeling.Analysis;

/// <summary>
/// Sunburst/sector segment representing a hierarchy block and contribution value.
/// </summary>
public sealed record ContributionSegment(int BlockId, string Name, double Value);
