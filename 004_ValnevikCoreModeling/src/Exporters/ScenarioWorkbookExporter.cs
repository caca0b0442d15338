using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Valnevik.Core.Modeling.Exporters
{
    /// <summary>
    /// Builds a multi-scenario ratings workbook: rows = leaf criteria (by name), columns =
    /// <c>Alternative::Scenario</c> groups, so each alternative can carry a different rating under each
    /// scenario. A "Baseline" scenario always exists; further scenarios can be added by copying a column
    /// group and renaming the scenario part of each header.
    /// </summary>
    public static class ScenarioWorkbookExporter
    {
        public const string BaselineScenarioName = "Baseline";
        public const string TemplateScenarioName = "Scenario 2";
        public const string SheetName = "Scenarios";
        public const string HeaderSeparator = "::";

        /// <summary>
        /// Builds the workbook bytes: a Baseline column group seeded from the model's current ratings, plus
        /// one empty <see cref="TemplateScenarioName"/> group with light amber headers.
        /// <paramref name="extraScenarioNames"/> (optional) replaces <see cref="TemplateScenarioName"/> with a
        /// caller-supplied list of scenarios after Baseline.
        /// </summary>
        public static byte[] Build(ValnevikModel model, IEnumerable<string>? extraScenarioNames = null)
        {
            using ClosedXML.Excel.XLWorkbook wb = new ClosedXML.Excel.XLWorkbook();
            ClosedXML.Excel.IXLWorksheet ws = wb.Worksheets.Add(SheetName);

            ws.Cell(1, 1).Value = "Scenario ratings workbook — criterion names must match the model. Column headers use Alternative::Scenario (e.g. Bear::Baseline). Add scenarios by copying a column group and renaming the scenario part of each header.";
            ws.Range(1, 1, 1, 8).Merge();
            ws.Row(1).Style.Font.Italic = true;
            ws.Row(1).Style.Font.FontSize = 10;

            List<string> scenarios = new List<string> { BaselineScenarioName };
            scenarios.AddRange(extraScenarioNames ?? new[] { TemplateScenarioName });
            // Case-insensitive dedup keeps the first spelling, so a caller-supplied "baseline"
            // never makes a second Baseline group.
            scenarios = scenarios.Distinct(StringComparer.OrdinalIgnoreCase).ToList();

            ImmutableArray<ValnevikAlternative> alternatives = model.Alternatives;
            List<ValnevikHBlock> leaves = LeafCriteria(model);
            // As in the CSV export, duplicate (block, alternative) ratings make ToDictionary
            // throw.
            Dictionary<(int BlockId, int AlternativeId), double> ratingLookup = model.Ratings.IsDefaultOrEmpty
                ? new Dictionary<(int, int), double>()
                : model.Ratings.ToDictionary(r => (r.CriterionBlockId, r.AlternativeId), r => r.RawWeight);

            // Header row 2: "Criterion" + one column per alternative per scenario.
            int col = 1;
            ws.Cell(2, col).Value = "Criterion";
            ws.Cell(2, col).Style.Font.Bold = true;
            col++;
            foreach (string scenarioName in scenarios)
            {
                foreach (ValnevikAlternative alt in alternatives)
                {
                    // The header must stay Alternative::Scenario; an alternative name containing
                    // "::" makes the split ambiguous.
                    ws.Cell(2, col).Value = alt.Name + HeaderSeparator + scenarioName;
                    ws.Cell(2, col).Style.Font.Bold = true;
                    // Comparison matches the dedup above, so a differently cased Baseline still
                    // gets blue headers and seeded values.
                    if (string.Equals(scenarioName, BaselineScenarioName, StringComparison.OrdinalIgnoreCase))
                    {
                        ws.Cell(2, col).Style.Fill.BackgroundColor = ClosedXML.Excel.XLColor.FromHtml("#E3F2FD"); // light blue — the current state
                    }
                    else
                    {
                        ws.Cell(2, col).Style.Fill.BackgroundColor = ClosedXML.Excel.XLColor.FromHtml("#FFF9C4"); // light amber — an editable scenario
                    }
                    col++;
                }
            }

            // One row per leaf criterion; Baseline columns are pre-filled from the model, every other
            // scenario column group starts blank.
            int row = 3;
            foreach (ValnevikHBlock leaf in leaves)
            {
                ws.Cell(row, 1).Value = leaf.Name;
                // Columns restart at 2 for each row, in the same scenario-then-alternative order
                // as the header, so values line up under their headers.
                col = 2;
                foreach (string scenarioName in scenarios)
                {
                    foreach (ValnevikAlternative alt in alternatives)
                    {
                        // Only Baseline is seeded; other scenario cells are still stepped over so
                        // later groups stay aligned.
                        if (string.Equals(scenarioName, BaselineScenarioName, StringComparison.OrdinalIgnoreCase)
                            && ratingLookup.TryGetValue((leaf.Id, alt.Id), out double raw))
                        {
                            // Verbal ratings are written as text labels, numeric ones as strings,
                            // not numbers, so cells hold the same text the CSV export produces.
                            ws.Cell(row, col).Value = FormatRaw(model, leaf, raw);
                        }
                        col++;
                    }
                }
                row++;
            }

            // Sizes columns to their contents, so it runs after all values are written.
            ws.Columns().AdjustToContents();
            // Freezing rows 1 and 2 keeps the note and headers in view; column 1 keeps criterion
            // names visible while scrolling across scenarios.
            ws.SheetView.FreezeRows(2);
            ws.SheetView.FreezeColumns(1);

            using MemoryStream stream = new MemoryStream();
            wb.SaveAs(stream);
            return stream.ToArray();
        }

        private static List<ValnevikHBlock> LeafCriteria(ValnevikModel model)
        {
            return model.Blocks
                .Where(b => b.Level > 0 && (b.Children.IsDefaultOrEmpty || b.Children.Length == 0))
                .OrderBy(b => b.Level).ThenBy(b => b.VerticalPos).ThenBy(b => b.Name)
                .ToList();
        }

        /// <summary>
        /// Same as the CSV FormatRaw but without quoting, since cells need no CSV escaping.
        /// </summary>
        private static string FormatRaw(ValnevikModel model, ValnevikHBlock leaf, double raw)
        {
            if (leaf.ScaleType == "Verbal" && leaf.ScaleIndex is int vi)
            {
                ValnevikVerbalScale? scale = model.Scales.OfType<ValnevikVerbalScale>().FirstOrDefault(s => s.Index == vi);
                if (scale != null)
                {
                    int rounded = (int)Math.Round(raw);
                    if (rounded >= 0 && rounded < scale.Items.Length)
                        return scale.Items[rounded];
                }
            }
            return raw.ToString("0.###", CultureInfo.InvariantCulture);
        }
    }
}
