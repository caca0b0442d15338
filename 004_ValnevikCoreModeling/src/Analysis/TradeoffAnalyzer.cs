using System.Collections.Immutable;

namespace Valnevik.Core.Modeling.Analysis;

/// <summary>Trade-off what-if between leaf criteria — pure maths, no I/O.</summary>
public static class TradeoffAnalyzer
{
    /// <summary>Blocks a trade-off can be run for: those with global weight &gt; 0 and a non-degenerate quantitative scale.
    /// Empty for metric-less criteria.</summary>
    public static IReadOnlyList<(int BlockId, string Name)> ReferenceCandidates(ValnevikModel model, DecisionAnalysis analysis)
    {
        if (model is null || analysis is null || analysis.Leaves.IsDefaultOrEmpty)
            return Array.Empty<(int, string)>();
        var byId = model.Blocks.ToDictionary(b => b.Id);
        var scales = NumericScaleIndex(model);
        var weight = WeightById(analysis);
        return analysis.Leaves
            .Where(l => byId.TryGetValue(l.BlockId, out var b) && NumericScaleFor(b, scales) is { } s
                        && s.BestValue != s.WorstValue && weight.TryGetValue(l.BlockId, out var w) && w > 0)
            .GroupBy(l => l.BlockId).Select(g => g.First())
            .Select(l => (l.BlockId, l.Name)).ToList();
    }

    /// <summary>Trade-off of <paramref name="referenceBlockId"/> against every other leaf criterion: the value gained by one
    /// unit of the reference at its baseline is scaled by the weight ratio, and each other criterion's required change is
    /// found by inverting its own value function at its baseline. The reference row gets 1; rows without a scale, weight
    /// or baseline get none.</summary>
    public static TradeoffResult Analyze(
        ValnevikModel model, DecisionAnalysis analysis, int referenceBlockId,
        TradeoffMode mode = TradeoffMode.ModelMidpoint, int? alternativeId = null)
    {
        if (model is null || analysis is null || analysis.Leaves.IsDefaultOrEmpty) return null;
        var byId = model.Blocks.ToDictionary(b => b.Id);
        var scales = NumericScaleIndex(model);
        var weight = WeightById(analysis);
        var rawRating = RawRatingIndex(model);

        if (!byId.TryGetValue(referenceBlockId, out var refBlock)) return null;
        var refScale = NumericScaleFor(refBlock, scales);
        // When best equals worst the value function has no span, so no unit change can be
        // measured.
        if (refScale is null || refScale.BestValue == refScale.WorstValue) return null;
        // A reference with zero weight would divide every weight ratio by zero, so it yields no
        // result.
        if (!weight.TryGetValue(referenceBlockId, out var referenceWeight) || referenceWeight <= 0) return null;   // nothing to move

        var refX = BaselineX(refBlock.Id, refScale, mode, alternativeId, rawRating);            // reference baseline in its own units
        // The slope is taken as the forward difference over one unit from the baseline, so it
        // reflects the value function's shape there rather than an average across the scale.
        double? refSlope = refX is { } rx
            ? ValueFunctionEvaluator.Evaluate(refBlock.ValueFunction, refScale.BestValue, refScale.WorstValue, rx + 1)
              - ValueFunctionEvaluator.Evaluate(refBlock.ValueFunction, refScale.BestValue, refScale.WorstValue, rx)
            : null;                                                                              // needed for Δx of the other rows

        var rows = ImmutableArray.CreateBuilder<TradeoffRow>();
        // Leaves are deduplicated by block id, keeping the first, to match how the weight index
        // picks its entry.
        foreach (var leaf in analysis.Leaves.GroupBy(l => l.BlockId).Select(g => g.First()))
        {
            if (!byId.TryGetValue(leaf.BlockId, out var block)) continue;
            bool isRef = leaf.BlockId == referenceBlockId;

            double? otherWeight = weight.TryGetValue(leaf.BlockId, out var wOther) ? wOther : null;
            // The weight ratio is reported for every row with a weight, including the reference
            // (always 1) and rows that get no Δx.
            double? weightRatio = otherWeight is { } ow ? ow / referenceWeight : null;
            var otherScale = NumericScaleFor(block, scales);

            double? deltaX = null;
            if (isRef)
                deltaX = 1.0;
            else if (otherScale is not null && otherWeight is { } wo && wo > 0 && refSlope is { } rs)
            {
                double? otherX = BaselineX(block.Id, otherScale, mode, alternativeId, rawRating);
                if (otherX is { } ox)
                {
                    // Dividing by the other weight converts the reference's value step into the
                    // other criterion's value units: with weights 0.4 and 0.2 and a reference
                    // slope of 0.05, the other criterion must gain 0.4 / 0.2 * 0.05 = 0.1 of its
                    // own value.
                    double gain = referenceWeight / wo * rs;
                    double before = ValueFunctionEvaluator.Evaluate(block.ValueFunction, otherScale.BestValue, otherScale.WorstValue, ox);
                    // The required value is inverted from the other baseline, so a curved value
                    // function gives a Δx that depends on where it starts. No row is produced when
                    // the target is out of reach.
                    double? required = ValueFunctionEvaluator.Invert(block.ValueFunction, otherScale.BestValue, otherScale.WorstValue, before + gain, ox);
                    deltaX = required is { } req ? req - ox : null;
                }
            }

            rows.Add(new TradeoffRow(
                leaf.BlockId, leaf.Name,
                deltaX, otherScale?.Units, otherScale?.WorstValue, otherScale?.BestValue,
                weightRatio, isRef));
        }
        // The alternative id is kept only in Alternative mode, so a midpoint result never carries
        // a stray id.
        return new TradeoffResult(referenceBlockId, refBlock.Name, mode, mode == TradeoffMode.Alternative ? alternativeId : null,
            rows.ToImmutable());
    }

    /// <summary>Baseline for μ(x): the scale midpoint in <see cref="TradeoffMode.ModelMidpoint"/>, otherwise the given
    /// alternative's raw rating. Null when the alternative is unknown or has no rating for the block.</summary>
    private static double? BaselineX(int blockId, ValnevikNumericScale scale, TradeoffMode mode, int? alternativeId,
                                     IReadOnlyDictionary<(int, int), double> rawRating)
    {
        // The midpoint is the same whichever end is best, so reversed scales need no special case.
        if (mode == TradeoffMode.ModelMidpoint) return (scale.WorstValue + scale.BestValue) / 2.0;
        // A missing alternative id or rating gives null, and the caller then leaves Δx empty for
        // that row.
        return alternativeId is { } altId && rawRating.TryGetValue((blockId, altId), out var v) ? v : null;
    }

    private static Dictionary<int, ValnevikNumericScale> NumericScaleIndex(ValnevikModel model)
        => model.Scales.IsDefaultOrEmpty ? new()
            : model.Scales.OfType<ValnevikNumericScale>().GroupBy(s => s.Index).ToDictionary(g => g.Key, g => g.First());

    private static Dictionary<int, double> WeightById(DecisionAnalysis analysis)
        => analysis.Leaves.GroupBy(l => l.BlockId).ToDictionary(g => g.Key, g => g.First().GlobalWeight);

    private static Dictionary<(int Block, int Alt), double> RawRatingIndex(ValnevikModel model)
    {
        var dict = new Dictionary<(int, int), double>();
        if (!model.Ratings.IsDefaultOrEmpty)
            foreach (var r in model.Ratings) dict[(r.CriterionBlockId, r.AlternativeId)] = r.RawWeight;
        return dict;
    }

    // numeric metric for a quantitative criterion
    private static ValnevikNumericScale NumericScaleFor(ValnevikHBlock block, IReadOnlyDictionary<int, ValnevikNumericScale> scales)
        => block.ScaleIndex is { } i && block.ScaleType == "Numeric" && scales.TryGetValue(i, out var s) ? s : null;
}
