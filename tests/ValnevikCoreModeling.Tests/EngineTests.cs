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

        var result = await session.RecalculateAsync(new EngineProjector());

        Assert.NotNull(result);
        Assert.Empty(result!.Warnings);
        Assert.Equal(new[] { ("A", 0.64), ("B", 0.6) }, result.Scores.Select(s => (s.Name, Math.Round(s.DecisionScore, 4))));
        Assert.False(session.NeedsRecalculation);
    }
}
