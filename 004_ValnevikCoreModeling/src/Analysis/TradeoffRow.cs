/*
 * Immutable record describing one target block's row, where the tradeoff, units, worst, best and
 * relative weight may each be null.
 */
namespace Valnevik.Core.Modeling.Analysis;

public sealed record TradeoffRow(
    int TargetBlockId,
    string Name,
    double? Tradeoff,
    string? Units,
    double? Worst,
    double? Best,
    double? RelativeWeight,
    bool IsReference);
