/*
 * Tests the CSV round trips for ratings and scales on the shared car model. Each test builds a
 * fresh session, produces or writes CSV text, asks an importer for a plan, and then applies that
 * plan. Planning and applying are separate calls, so the counts and bound changes a plan reports
 * can be checked before the model changes.
 */
using Valnevik.Core.Modeling;
using Valnevik.Core.Modeling.Exporters;
using Valnevik.Core.Modeling.Importers;

namespace ValnevikCoreModeling.Tests;

public class CsvTests
{
    [Fact]
    public void Ratings_template_plan_and_apply_update_ratings_and_widen_an_off_scale_bound()
    {
        var s = TestModels.CarSession();
        // The template is a wide grid with one row per criterion, an empty XID column and one
        // column per alternative. The expected text is written with \r\n and converted to
        // Environment.NewLine, so the check matches on any platform.
        var template = RatingsCsvExporter.BuildWideTemplate(s.CurrentModel);
        Assert.Contains("Criterion,XID,A,B\r\nCost,,20,60\r\nQuality,,4,9".Replace("\r\n", Environment.NewLine), template);

        // Cost B = 120 lies past the worst bound 100; Quality A is marked unrated.
        var csv = template.Replace("Cost,,20,60", "Cost,,30,120").Replace("Quality,,4,9", "Quality,,Unrated,7");
        // Expected counts in UpdateOnly mode: two criteria and two alternatives matched. Three
        // numeric cells are set (Cost A 30, Cost B 120, Quality B 7). The Unrated cell is both the
        // one rating to clear and the one unrated cell, and Cost B is the one off-scale cell.
        var plan = RatingsCsvImporter.Plan(s.CurrentModel, csv, new RatingsImportOptions { OverwriteMode = RatingsOverwriteMode.UpdateOnly });
        Assert.Equal((2, 2, 3, 1, 1, 1), (plan.MatchedCriteria, plan.MatchedAlternatives, plan.RatingsToSet, plan.RatingsToClear, plan.UnratedCells, plan.OffScaleCells));
        // Exactly one bound change is planned: scale 0's worst value moves from 100 to the
        // offending value 120.
        var bound = Assert.Single(plan.ScaleBoundUpdates);
        Assert.Equal((0, 100.0, 120.0), (bound.ScaleIndex, bound.OldWorst, bound.NewWorst));

        // The first argument is passed as null; the plan alone carries the changes.
        Assert.True(s.ApplyRatingsImport(null, plan));
        // Values on the widened Cost scale 0..120 (0 best): 30 -> 0.75, 120 -> 0; Quality 7 -> 0.7.
        Assert.Equal(new[] { (1, 0, 30.0, 0.75), (1, 1, 120.0, 0.0), (2, 1, 7.0, 0.7) },
            s.CurrentModel.Ratings.Select(r => (r.CriterionBlockId, r.AlternativeId, r.RawWeight, Math.Round(r.PVector, 9))).OrderBy(x => x));
        // The widened bound is stored on the scale itself, not only used for the values above.
        Assert.Equal(120, s.CurrentModel.Scales.OfType<ValnevikNumericScale>().Single(x => x.Index == 0).WorstValue);

        // A leaf without a scale whose values leave 0..1 is listed as scaled from its data.
        Assert.True(s.AddChildCriterion(0, "Safety", 0.0));
        // This CSV uses bare \n line endings and default options; Safety's raw values 3 and 4 lie
        // outside 0..1.
        var noScale = RatingsCsvImporter.Plan(s.CurrentModel, "Criterion,XID,A,B\nSafety,,3,4\n", new RatingsImportOptions());
        Assert.Equal(new[] { "Safety" }, noScale.NoScaleCriteria);
    }

    [Fact]
    public void Scales_csv_widens_an_existing_scale_and_creates_one_for_an_unscaled_leaf()
    {
        var s = TestModels.CarSession();
        Assert.True(s.AddChildCriterion(0, "Safety", 0.0));
        // Cost is given a new maximum of 200 and the units USD; Safety, which has no scale yet,
        // gets the range 1 to 5 in stars.
        var csv = "Criterion,Units,Min,Max\nCost,USD,0,200\nSafety,stars,1,5\n";

        var plan = ScalesCsvImporter.Plan(s.CurrentModel, csv, keepWiderBounds: false);
        // The assertions inspect the model that Apply returns, not the session.
        var m = ScalesCsvImporter.Apply(s.CurrentModel, plan);

        Assert.True(plan.Success);
        // Only Safety lacked a scale, so exactly one scale is created; Cost's is updated in place.
        Assert.Equal(1, plan.CreatedScales);
        // Cost keeps its direction (lower is better); the new scale runs worst 1 to best 5.
        Assert.Equal(new[] { (0, 0.0, 200.0, "USD"), (1, 10.0, 0.0, null), (2, 5.0, 1.0, "stars") },
            m.Scales.OfType<ValnevikNumericScale>().Select(x => (x.Index, x.BestValue, x.WorstValue, x.Units)));
        // The `is var b` pattern binds the Safety block so that its new scale index 2 and type
        // "Numeric" are compared in one tuple.
        Assert.Equal((2, "Numeric"), m.Blocks.Single(b => b.Name == "Safety") is var b ? (b.ScaleIndex, b.ScaleType) : default);
    }
}
