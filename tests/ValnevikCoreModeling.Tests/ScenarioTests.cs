/*
 * Tests the scenario workbook cycle with ClosedXML. The exporter builds an .xlsx in memory with
 * Baseline columns and one named scenario, and the test fills that scenario's cells through the
 * worksheet API. The edited bytes then go to the importer, and its result goes to the comparison
 * analyzer, which ranks the alternatives per scenario.
 */
using ClosedXML.Excel;
using Valnevik.Core.Modeling.Analysis;
using Valnevik.Core.Modeling.Exporters;
using Valnevik.Core.Modeling.Importers;

namespace ValnevikCoreModeling.Tests;

public class ScenarioTests
{
    [Fact]
    public void Scenario_workbook_exports_imports_and_compares_scenarios()
    {
        var model = TestModels.Car();
        var bytes = ScenarioWorkbookExporter.Build(model, new[] { "Cheap" });

        // Fill the "Cheap" columns (A::Cheap, B::Cheap) where B costs 10 instead of 60.
        using var wb = new XLWorkbook(new MemoryStream(bytes));
        var ws = wb.Worksheet(ScenarioWorkbookExporter.SheetName);
        // Row 2 holds headers of the form Alternative::Scenario, with the Baseline pair first;
        // criteria follow from row 3.
        Assert.Equal(new[] { "Criterion", "A::Baseline", "B::Baseline", "A::Cheap", "B::Cheap" }, ws.Row(2).Cells(1, 5).Select(c => c.GetString()));
        Assert.Equal(new[] { "Cost", "Quality" }, new[] { ws.Cell(3, 1).GetString(), ws.Cell(4, 1).GetString() });
        // A keeps Cost 20 and Quality 4 in Cheap, while B gets Cost 10 and keeps Quality 9.
        ws.Cell(3, 4).Value = 20; ws.Cell(3, 5).Value = 10;
        ws.Cell(4, 4).Value = 4; ws.Cell(4, 5).Value = 9;
        using var edited = new MemoryStream();
        wb.SaveAs(edited);

        var import = ScenarioWorkbookImporter.Parse(model, edited.ToArray(), "car.xlsx");
        Assert.True(import.Success);
        Assert.Equal(new[] { "Baseline", "Cheap" }, import.Scenarios.Select(s => s.Name));
        // 8 cells come from 2 criteria × 2 alternatives × 2 scenarios.
        Assert.Equal(8, import.TotalCells);

        var cmp = ScenarioComparisonAnalyzer.Compare(model, import);
        // Baseline: A 0.64, B 0.60. Cheap: B's cost value 0.9 gives 0.6*0.9 + 0.4*0.9 = 0.90.
        Assert.Equal("Baseline", cmp.BaselineName);
        Assert.Equal(new[] { ("Baseline", "A", 0.64), ("Cheap", "B", 0.9) },
            cmp.Scenarios.Select(s => (s.Name, s.TopAlternativeName, Math.Round(s.TopScore, 9))));
        var b = cmp.Alternatives.Single(a => a.Name == "B");
        // B ranks 2nd in Baseline (0.6 against A's 0.64) and 1st in Cheap (0.9 against 0.64).
        Assert.Equal(new[] { (0.6, 2), (0.9, 1) }, b.ByScenario.Select(x => (Math.Round(x.Score, 9), x.Rank)));
    }
}
