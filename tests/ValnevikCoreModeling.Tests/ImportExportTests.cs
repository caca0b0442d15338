/*
 * Round-trip tests for the file formats. A car model enriched with notes and two value-function
 * shapes is exported to .ixrovik and imported again. The engine Ixrovik export is also chained
 * into the legacy .valnevik exporter and importer. Every check compares the loaded model with
 * values known from TestModels, so a field lost by either writer or reader shows up as a mismatch.
 */
using System.Collections.Immutable;
using Valnevik.Core.Modeling;
using Valnevik.Core.Modeling.Exporters;
using Valnevik.Core.Modeling.Importers;

namespace ValnevikCoreModeling.Tests;

public class ImportExportTests
{
    /// <summary>
    /// Adds a note, question and XID to Cost, a three-point custom curve of type 10 with a
    /// declining slope on Cost, and an exponential-style shape of type 8 on Quality. The notes and
    /// curves are added through session edits, so they are part of the model being exported.
    /// </summary>
    private static ValnevikModel CarWithShapesAndNotes()
    {
        var s = TestModels.CarSession();
        Assert.True(s.UpdateBlockNoteFields(1, "Total cost of ownership", "What does it cost over 5 years?", "X-7"));
        Assert.True(s.SetValueFunction(1, new ValnevikValueFunction(true, ValnevikValueSlope.Declining, 10,
            ImmutableArray.Create(new ValnevikCurvePoint(0, 1), new ValnevikCurvePoint(50, 0.7), new ValnevikCurvePoint(100, 0)))));
        Assert.True(s.SetValueFunction(2, new ValnevikValueFunction(true, ValnevikValueSlope.Increasing, 8,
            ExpReferenceX: 5, ExpCoefficient: 1.5, ExpReferenceValue: 0.4)));
        return s.CurrentModel;
    }

    [Fact]
    public async Task Ixrovik_export_loads_again_with_hierarchy_scales_ratings_value_functions_and_notes()
    {
        var path = Path.Combine(TestModels.TempDir(), "car.ixrovik");
        // The exporter reports its own success before any reading is attempted.
        var export = await new IxrovikExporter().ExportAsync(CarWithShapesAndNotes(), path);
        Assert.True(export.Success);

        var (m, result) = await new IxrovikImporter().ImportAsync(path);

        Assert.True(result.Success);
        // The metadata records the source extension and that value functions were present, since
        // two were written.
        Assert.Equal(".ixrovik", m.ImportMetadata!.SourceFormat);
        Assert.True(m.ImportMetadata.HadValueFunctions);
        // The goal's child priorities come back as exactly 0.6 and 0.4, with no rounding applied.
        Assert.Equal(new[] { (1, 0.6), (2, 0.4) }, m.Blocks.Single(b => b.Id == 0).Children.Select(c => (c.ChildBlockId, c.PVector)));
        var cost = m.Blocks.Single(b => b.Id == 1);
        Assert.Equal(("Total cost of ownership", "What does it cost over 5 years?", "X-7"), (cost.Note, cost.Question, cost.Xid));
        Assert.Equal((0, "Numeric"), (cost.ScaleIndex, cost.ScaleType));
        var costScale = m.Scales.OfType<ValnevikNumericScale>().Single(x => x.Index == 0);
        Assert.Equal((0.0, 100.0), (costScale.BestValue, costScale.WorstValue));
        // The custom points must come back in their written order with both coordinates intact.
        Assert.Equal(new[] { (0.0, 1.0), (50.0, 0.7), (100.0, 0.0) }, cost.ValueFunction!.CustomPoints.Select(p => (p.X, p.Value)));
        var q = m.Blocks.Single(b => b.Id == 2).ValueFunction!;
        // Quality's shape keeps its curve type, its three exponential parameters and its
        // increasing slope.
        Assert.Equal((8, 5.0, 1.5, 0.4, ValnevikValueSlope.Increasing), (q.CurveType, q.ExpReferenceX, q.ExpCoefficient, q.ExpReferenceValue, q.Slope));
        // Ratings are sorted before comparing, so the order in which the reader stores them does
        // not matter.
        Assert.Equal(new[] { (1, 0, 20.0), (1, 1, 60.0), (2, 0, 4.0), (2, 1, 9.0) },
            m.Ratings.Select(r => (r.CriterionBlockId, r.AlternativeId, r.RawWeight)).OrderBy(x => x));
    }

    [Fact]
    public async Task Engine_ixrovik_and_legacy_valnevik_exports_load_again()
    {
        var dir = TestModels.TempDir();
        var enginePath = Path.Combine(dir, "car-engine.ixrovik");
        var s = TestModels.CarSession();
        Assert.True(s.UpdateBlockNote(1, "Total cost"));
        // The engine exporter writes synchronously; its file is then read like any other .ixrovik.
        new EngineIxrovikExporter().Write(s.CurrentModel, enginePath);
        var (fromEngine, _) = await new IxrovikImporter().ImportAsync(enginePath);

        var legacyPath = Path.Combine(dir, "car.valnevik");
        // The legacy exporter is fed the model read back from the engine file, so the legacy check
        // covers both conversions in a row.
        Assert.True(await new LegacyValnevikExporter().ExportAsync(fromEngine, legacyPath));
        var (fromLegacy, legacyResult) = await new LegacyValnevikImporter().ImportAsync(legacyPath);
        Assert.True(legacyResult.Success);

        // The null-forgiving operator is used because the legacy import result's model is typed as
        // nullable.
        foreach (var m in new[] { fromEngine, fromLegacy! })
        {
            Assert.Equal("Car", m.Name);
            Assert.Equal(new[] { "Best car", "Cost", "Quality" }, m.Blocks.Select(b => b.Name));
            Assert.Equal("Total cost", m.Blocks[1].Note);
            Assert.Equal(new[] { "A", "B" }, m.Alternatives.Select(a => a.Name));
            // Unlike the first test, the priorities here are compared after rounding to 6 places.
            Assert.Equal(new[] { 0.6, 0.4 }, m.Blocks[0].Children.Select(c => Math.Round(c.PVector, 6)));
            Assert.Equal(new[] { (1, 0, 20.0), (1, 1, 60.0), (2, 0, 4.0), (2, 1, 9.0) },
                m.Ratings.Select(r => (r.CriterionBlockId, r.AlternativeId, r.RawWeight)).OrderBy(x => x));
            var quality = m.Scales.OfType<ValnevikNumericScale>().Single(x => x.Index == 1);
            // Quality keeps best 10 and worst 0, so its higher-is-better direction survives both
            // formats.
            Assert.Equal((10.0, 0.0), (quality.BestValue, quality.WorstValue));
            // Cost is on scale 0, which counts as assigned.
            Assert.Equal((0, "Numeric"), (m.Blocks[1].ScaleIndex, m.Blocks[1].ScaleType));
        }
    }
}
