/*
 * Tests that the engine projector, run through a session, returns live scores. The car model is
 * written with the engine exporter, read back by the Ixrovik importer, wrapped in a new session
 * and recalculated. A second step applies a rating command and recalculates in one call, showing
 * that the scores follow the edited in-memory model.
 */
using Valnevik.Core.Modeling;
using Valnevik.Core.Modeling.Commands;
using Valnevik.Core.Modeling.Exporters;
using Valnevik.Core.Modeling.Importers;
using Valnevik.Core.Modeling.Projectors;

namespace ValnevikCoreModeling.Tests;

public class EngineTests
{
    [Fact]
    public async Task Recalculating_an_imported_rated_model_returns_the_engines_live_scores()
    {
        var path = Path.Combine(TestModels.TempDir(), "car.ixrovik");
        new EngineIxrovikExporter().Write(TestModels.Car(), path);
        var (model, _) = await new IxrovikImporter().ImportAsync(path);
        var session = new ModelSession(model);

        // After a successful recalculation the session no longer reports that one is needed.
        var result = await session.RecalculateAsync(new EngineProjector());

        Assert.NotNull(result);
        Assert.Empty(result!.Warnings);
        // A 0.64 and B 0.6 are the linear values worked out for the shared model, rounded to 4
        // places.
        Assert.Equal(new[] { ("A", 0.64), ("B", 0.6) }, result.Scores.Select(s => (s.Name, Math.Round(s.DecisionScore, 4))));
        Assert.False(session.NeedsRecalculation);

        // The engine scores the edited model, not the file: B's cost 0 is worth 1, 0.6 + 0.36.
        var edited = await session.ApplyAndRecalculateAsync(new UpdateRatingCommand { CriterionBlockId = 1, AlternativeId = 1, RawWeight = 0 }, new EngineProjector());
        // The order of Scores follows the values: B, now the higher, comes first.
        Assert.Equal(new[] { ("B", 0.96), ("A", 0.64) }, edited.Result!.Scores.Select(s => (s.Name, Math.Round(s.DecisionScore, 4))));
    }

    [Fact]
    public void Pairwise_judgments_set_the_priorities_the_engine_normalises()
    {
        var s = TestModels.CarSession();
        // Cost judged "1" over Quality: twice as important, so priorities 2/3 and 1/3 (the equal raw
        // weights would give 1/2 each).
        Assert.True(s.SetParentChildWeighting(0, ValnevikChildWeightingMode.PairwiseComparison, ValnevikParentWeightScalePreset.Definable, 0,
            new[] { (1, 1.0), (2, 1.0) }, new[] { new[] { 0, 1 }, new[] { -1, 0 } }));
        var goal = s.CurrentModel.Blocks[0];
        // The goal keeps the mode and the pairwise scale index that were passed in.
        Assert.Equal((ValnevikChildWeightingMode.PairwiseComparison, 0), (goal.ChildWeightingMode, goal.ChildPairwiseScaleIndex));
        // 2/3 and 1/3 rounded to 6 places give 0.666667 and 0.333333.
        Assert.Equal(new[] { 0.666667, 0.333333 }, goal.Children.Select(c => Math.Round(c.PVector, 6)));
    }
}
