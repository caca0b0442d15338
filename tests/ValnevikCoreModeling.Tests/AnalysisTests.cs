/*
 * Checks the Valnevik.Core.Modeling analyses against the two-alternative car model. It covers
 * weighted scoring and what-if weights, custom-point and exponential value functions,
 * per-criterion contribution and head-to-head splits, trade-offs against a reference criterion,
 * screening rules, rating completeness and distribution densities. Scores are rounded to nine
 * decimals so that sums of products compare exactly.
 */
using System.Collections.Immutable;
using Valnevik.Core.Modeling;
using Valnevik.Core.Modeling.Analysis;

namespace ValnevikCoreModeling.Tests;

public class AnalysisTests
{
    private static IEnumerable<(string, double)> Scores(DecisionAnalysis a)
        => a.Alternatives.Select(x => (x.Name, Math.Round(x.Score, 9)));

    [Fact]
    public void Decision_analyzer_scores_follows_value_functions_and_answers_what_if_weights()
    {
        var s = TestModels.CarSession();
        // Cost weighs 0.6 and Quality 0.4. A's values 0.8 and 0.4 give 0.48 + 0.16 = 0.64, and B's
        // values 0.4 and 0.9 give 0.24 + 0.36 = 0.60.
        Assert.Equal(new[] { ("A", 0.64), ("B", 0.6) }, Scores(DecisionAnalyzer.Analyze(s.CurrentModel)));
        // Block 1 is Cost.
        Assert.Equal(0.6, DecisionAnalyzer.CurrentWeightOf(s.CurrentModel, 1));
        // Cost at 0.5: A = 0.5*0.8 + 0.5*0.4 = 0.60, B = 0.5*0.4 + 0.5*0.9 = 0.65.
        Assert.Equal(new[] { ("A", 0.6), ("B", 0.65) }, Scores(DecisionAnalyzer.AnalyzeWithCriterionWeight(s.CurrentModel, 1, 0.5)));

        // Custom points (curve type 10) on Cost: 20 -> 1 - 0.3*20/50 = 0.88, 60 -> 0.7 - 0.7*10/50 = 0.56.
        Assert.True(s.SetValueFunction(1, new ValnevikValueFunction(true, ValnevikValueSlope.Declining, 10,
            ImmutableArray.Create(new ValnevikCurvePoint(0, 1), new ValnevikCurvePoint(50, 0.7), new ValnevikCurvePoint(100, 0)))));
        // Exponential (curve type 8) on Quality through (5, 0.5) with coefficient ln 2 per span:
        // 4 -> 0.5 * 2^-0.1, 9 -> 0.5 * 2^0.4.
        Assert.True(s.SetValueFunction(2, new ValnevikValueFunction(true, ValnevikValueSlope.Increasing, 8,
            ExpReferenceX: 5, ExpCoefficient: Math.Log(2), ExpReferenceValue: 0.5)));
        // The new curve values are weighted by the unchanged 0.6 and 0.4: Cost 0.88 and 0.56,
        // Quality 0.5 * 2^-0.1 and 0.5 * 2^0.4.
        Assert.Equal(new[] { ("A", Math.Round(0.6 * 0.88 + 0.4 * 0.5 * Math.Pow(2, -0.1), 9)), ("B", Math.Round(0.6 * 0.56 + 0.4 * 0.5 * Math.Pow(2, 0.4), 9)) },
            Scores(DecisionAnalyzer.Analyze(s.CurrentModel)));
    }

    [Fact]
    public void Contribution_and_head_to_head_breakdowns_split_scores_by_criterion()
    {
        var model = TestModels.Car();
        var analysis = DecisionAnalyzer.Analyze(model);

        // The car model has a single contribution level, index 1.
        Assert.Equal(new[] { (1, "Level 1") }, ContributionBreakdown.ContributionLevels(model).Select(l => (l.LevelIndex, l.Name)));
        // Segments come back in criterion order, so Segments[0] is Cost and Segments[1] is
        // Quality.
        var breakdown = ContributionBreakdown.Compute(model, analysis, 0, 1);
        // A: Cost 0.6*0.8 = 0.48, Quality 0.4*0.4 = 0.16; B: 0.24 and 0.36.
        Assert.Equal(new[] { ("A", 0.64, 0.48, 0.16), ("B", 0.6, 0.24, 0.36) },
            breakdown.Alternatives.Select(a => (a.Name, Math.Round(a.Total, 9), Math.Round(a.Segments[0].Value, 9), Math.Round(a.Segments[1].Value, 9))));

        var rows = HeadToHeadBreakdown.Rows(model, analysis, 1);
        // ContributionOf(i) is alternative i's share, so Cost gives 0.48 - 0.24 = 0.24 and Quality
        // gives 0.16 - 0.36 = -0.2.
        Assert.Equal(new[] { ("Cost", 0.24), ("Quality", -0.2) },
            rows.Select(r => (r.Name, Math.Round(r.ContributionOf(0) - r.ContributionOf(1), 9))));
    }

    [Fact]
    public void Tradeoff_converts_one_unit_of_the_reference_into_the_other_criteria()
    {
        var model = TestModels.Car();
        var analysis = DecisionAnalyzer.Analyze(model);
        // Both leaf criteria, Cost (1) and Quality (2), can serve as the reference.
        Assert.Equal(new[] { 1, 2 }, TradeoffAnalyzer.ReferenceCandidates(model, analysis).Select(c => c.BlockId));

        // One more EUR loses 0.01 of Cost's value, worth 0.6*0.01; Quality must give up
        // 0.006 / 0.4 = 0.015 of its value, i.e. 0.15 points on its 0..10 scale.
        foreach (var (mode, alt) in new[] { (TradeoffMode.ModelMidpoint, (int?)null), (TradeoffMode.Alternative, 0) })
        {
            var result = TradeoffAnalyzer.Analyze(model, analysis, 1, mode, alt);
            // The reference row has trade-off 1 and relative weight 1. Quality's relative weight
            // is 0.4 / 0.6 ≈ 0.666667, and both modes yield the same rows.
            Assert.Equal(new[] { ("Cost", 1.0, 1.0, true), ("Quality", -0.15, Math.Round(0.4 / 0.6, 6), false) },
                result.Rows.Select(r => (r.Name, Math.Round(r.Tradeoff!.Value, 6), Math.Round(r.RelativeWeight!.Value, 6), r.IsReference)));
        }
    }

    [Fact]
    public void Screening_completeness_and_density()
    {
        var s = TestModels.CarSession();
        // Clears one rating of the second alternative, which the completeness counts below reflect
        // as (1, 2).
        Assert.True(s.ClearRating(2, 1));
        // The with expression copies the model and adds one rule. Under it, A's Cost of 20 passes
        // "no worse than 50", while B's Cost of 60 fails.
        var model = s.CurrentModel with
        {
            ScreeningRules = ImmutableArray.Create(new ValnevikScreeningRule("Affordable",
                ImmutableArray.Create(new ValnevikRuleClause(1, "Cost", true, "no worse than", 50))))
        };

        var screening = ScreeningEvaluator.Evaluate(model);
        Assert.True(screening[0].Passes);
        Assert.Equal(new[] { "Affordable" }, screening[1].FailingRules);

        Assert.Equal(new[] { 1, 2 }, RatingCompleteness.RatedLeaves(model).Select(b => b.Id));
        Assert.Equal((2, 2), RatingCompleteness.ComputePerAlternative(model)[0]);
        Assert.Equal((1, 2), RatingCompleteness.ComputePerAlternative(model)[1]);
        Assert.Equal((1, 4), RatingCompleteness.ComputeModelTotals(model));

        // Standard normal density at 0 is 1 / √(2π) ≈ 0.398942.
        Assert.Equal(0.398942, Math.Round(DistributionDensity.Pdf(new ValnevikUncertainty(ValnevikDistributionType.Normal, 0, 1), 0), 6));
        Assert.Equal(0.25, DistributionDensity.Pdf(new ValnevikUncertainty(ValnevikDistributionType.Uniform, Lower: 0, Upper: 4), 1));
        // A triangle on 0..4 with mode 2 gives, at 1, 2·(1 - 0) / ((4 - 0)·(2 - 0)) = 0.25.
        Assert.Equal(0.25, DistributionDensity.Pdf(new ValnevikUncertainty(ValnevikDistributionType.Triangle, 2, Lower: 0, Upper: 4), 1));
        // 5 lies outside 0..4, so its density is 0.
        Assert.Equal(0, DistributionDensity.Pdf(new ValnevikUncertainty(ValnevikDistributionType.Uniform, Lower: 0, Upper: 4), 5));
        // A lower bound alone cuts the normal density below it and narrows the plot range to it.
        var lowerOnly = new ValnevikUncertainty(ValnevikDistributionType.Normal, 0, 1, Lower: 0.5);
        Assert.Equal(0, DistributionDensity.Pdf(lowerOnly, 0));
        // The lower end is raised from -10 to the bound 0.5, and the upper end comes back as 4.0,
        // not the requested 10.
        Assert.Equal((0.5, 4.0), DistributionDensity.PlotRange(lowerOnly, -10, 10));
    }
}
