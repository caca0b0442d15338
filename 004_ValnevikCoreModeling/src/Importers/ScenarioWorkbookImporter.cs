/*
 * Reads an xlsx workbook of scenario ratings and turns it into one ScenarioRatingSet per scenario
 * for the given model. Both public overloads wrap their input in a stream factory and call the
 * private Parse. That method builds case-insensitive name lookups for leaf criteria and
 * alternatives, then finds the sheet and header row. It maps each header column to an alternative
 * id and a scenario name, then resolves every non-empty data cell through RatingCellResolver.
 * Warnings and errors go into two builders shared with the helpers, and checks that fail end early
 * through Fail.
 */
using System.Collections.Immutable;
using Valnevik.Core.Modeling.Scenarios;
using ClosedXML.Excel;

namespace Valnevik.Core.Modeling.Importers;

/// <summary>
/// Reads a multi-scenario workbook — one pass over the Scenarios sheet.
/// Criteria and alternatives are matched by name.
/// </summary>
public static class ScenarioWorkbookImporter
{
    /// <summary>
    /// The factory creates a MemoryStream over the bytes, and Parse calls it once, when it opens
    /// the workbook.
    /// </summary>
    public static ScenarioWorkbookImport Parse(ValnevikModel model, byte[] xlsxBytes, string? sourceFileName = null) =>
        Parse(model, () => new MemoryStream(xlsxBytes), sourceFileName);

    /// <summary>
    /// The factory returns the caller's stream itself, so the workbook reads that stream directly.
    /// </summary>
    public static ScenarioWorkbookImport Parse(ValnevikModel model, Stream stream, string? sourceFileName = null) =>
        Parse(model, () => stream, sourceFileName);

    // -----------------------------------------------------------------
    // Implementation
    // -----------------------------------------------------------------

    private static ScenarioWorkbookImport Parse(ValnevikModel model, Func<Stream> openStream, string? sourceFileName)
    {
        var warnings = ImmutableArray.CreateBuilder<string>();
        var errors   = ImmutableArray.CreateBuilder<string>();

        // This check runs before the workbook is opened, so a model without alternatives never
        // touches the stream.
        if (model.Alternatives.IsDefaultOrEmpty) { errors.Add("The model has no alternatives."); return Fail(warnings, errors, sourceFileName); }

        // ---- 1. Leaf-criterion name → H-block lookup -------------------
        var leaves = model.Blocks
            .Where(b => b.Level > 0 && (b.Children.IsDefaultOrEmpty || b.Children.Length == 0))
            .ToList();

        // A leaf is a block with Level above zero and no children. Without any leaves, no data row
        // could match a criterion.
        if (leaves.Count == 0) { errors.Add("The model has no leaf criteria."); return Fail(warnings, errors, sourceFileName); }

        // Matching ignores case, so "Cost" in the sheet finds a criterion named "cost". When two
        // leaves share a name, the first one wins and a warning is added.
        var leafByName = new Dictionary<string, ValnevikHBlock>(StringComparer.OrdinalIgnoreCase);
        foreach (var b in leaves)
            if (!leafByName.TryAdd(b.Name, b))
                warnings.Add($"Criterion \"{b.Name}\" is not unique — using the first match.");

        // Alternatives are keyed by name and mapped to their Id, using the same first-wins rule
        // for duplicates.
        var altIdByName = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        foreach (var a in model.Alternatives)
            if (!altIdByName.TryAdd(a.Name, a.Id))
                warnings.Add($"Alternative \"{a.Name}\" is not unique — using the first match.");

        // ---- 2. Open the workbook and find the Scenarios sheet ----------
        using var wb = new XLWorkbook(openStream());

        // The sheet is chosen by the exporter's sheet name, ignoring case. If no sheet has that
        // name, the first worksheet is used.
        var ws = wb.Worksheets.FirstOrDefault(w => string.Equals(w.Name, Exporters.ScenarioWorkbookExporter.SheetName, StringComparison.OrdinalIgnoreCase))
                 ?? wb.Worksheets.First();

        // ---- 3. Find the header row (first row with "Criterion" in A) ---
        var headerRow = FindHeaderRow(ws);
        if (headerRow < 0)
        {
            errors.Add("Could not find a header row with \"Criterion\" in column A.");
            return Fail(warnings, errors, sourceFileName);
        }

        // ---- 4. Parse column headers: Alternative::Scenario -------------
        var columns = ParseColumns(ws, headerRow, altIdByName, warnings, errors);
        // ParseColumns has already recorded the error for this case.
        if (columns.Count == 0) return Fail(warnings, errors, sourceFileName);

        // ---- 5. Read data rows into per-scenario rating sets ------------
        var scenarios = columns
            .Select(c => c.ScenarioName)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();

        // Distinct keeps the first spelling of each name, and the comparer ignores case. So
        // columns headed "Bull" and "bull" fill the same list, stored under "Bull".
        var byScenario = scenarios.ToDictionary(
            n => n,
            _ => new List<ValnevikAlternativeRating>(),
            StringComparer.OrdinalIgnoreCase);

        // On a sheet with no used rows, lastRow equals headerRow, so the row loop does not run.
        int lastRow = ws.LastRowUsed()?.RowNumber() ?? headerRow;

        for (var r = headerRow + 1; r <= lastRow; r++)
        {
            // Column A holds the criterion name. Blank rows are skipped without a warning.
            var critName = ws.Cell(r, 1).GetString().Trim();
            if (critName.Length == 0) continue;

            if (!leafByName.TryGetValue(critName, out var hb))
            {
                warnings.Add($"No criterion named \"{critName}\" — row {r} skipped.");
                continue;
            }

            foreach (var col in columns)
            {
                var cell = ws.Cell(r, col.ColumnIndex);
                var raw  = cell.GetString().Trim();
                if (raw.Length == 0) continue;

                // The resolver returns null for a value it cannot use. It may also add its own
                // warnings to the shared builder.
                var rating = RatingCellResolver.TryResolve(
                    model, hb, col.AlternativeId, raw,
                    RatingsCsvImportMode.PreserveScales, warnings);

                if (rating is not null)
                    byScenario[col.ScenarioName].Add(rating);
            }
        }

        // ---- 6. Assemble scenario rating sets ---------------------------
        var sets = ImmutableArray.CreateBuilder<ScenarioRatingSet>();
        foreach (var name in scenarios)
        {
            var ratings = byScenario[name];
            // A scenario whose columns yielded no ratings is dropped rather than returned empty.
            if (ratings.Count == 0)
            {
                warnings.Add($"Scenario \"{name}\" has no ratings — skipped.");
                continue;
            }
            sets.Add(new ScenarioRatingSet(name, ratings.ToImmutableArray()));
        }

        // When this error is added, the result still carries an empty set list next to the
        // warnings.
        if (sets.Count == 0) errors.Add("No scenario contained any valid ratings.");

        return new ScenarioWorkbookImport(sets.ToImmutable(), warnings.ToImmutable(), errors.ToImmutable(), sourceFileName);
    }

    // -----------------------------------------------------------------
    // Header detection
    // -----------------------------------------------------------------

    private static int FindHeaderRow(IXLWorksheet ws)
    {
        // At most 30 rows are scanned, and 20 when the sheet reports no used row. For example, a
        // last used row of 12 scans rows 1 to 12, and a last used row of 500 scans rows 1 to 30.
        int max = Math.Min(ws.LastRowUsed()?.RowNumber() ?? 20, 30);
        for (var row = 1; row <= max; row++)
        {
            var a1 = ws.Cell(row, 1).GetString().Trim();
            if (string.Equals(a1, "Criterion", StringComparison.OrdinalIgnoreCase)) return row;
        }
        return -1;
    }

    private sealed record ScenarioColumn(int ColumnIndex, int AlternativeId, string ScenarioName);

    private static List<ScenarioColumn> ParseColumns(
        IXLWorksheet ws, int headerRow,
        IReadOnlyDictionary<string, int> altByName,
        ImmutableArray<string>.Builder warnings,
        ImmutableArray<string>.Builder errors)
    {
        const string Sep = Exporters.ScenarioWorkbookExporter.HeaderSeparator;
        const string Baseline = Exporters.ScenarioWorkbookExporter.BaselineScenarioName;
        var columns = new List<ScenarioColumn>();
        // Scanning starts at column 2, because column A holds criterion names.
        int lastCol = ws.LastColumnUsed()?.ColumnNumber() ?? 1;

        for (var c = 2; c <= lastCol; c++)
        {
            var header = ws.Cell(headerRow, c).GetString().Trim();
            if (header.Length == 0) continue;

            string altName, scenName;
            int sepIdx = header.IndexOf(Sep, StringComparison.Ordinal);
            // The check needs text before the separator. With the "::" form shown in the error
            // below, "Bear::Stress" gives alternative "Bear" and scenario "Stress". A header
            // starting with "::" has index 0, so it falls through to the baseline branch.
            if (sepIdx > 0)
            {
                altName  = header[..sepIdx].Trim();
                scenName = header[(sepIdx + Sep.Length)..].Trim();
            }
            else
            {
                // No separator — treat whole header as Baseline (single-scenario file)
                altName  = header;
                scenName = Baseline;
                warnings.Add($"Column \"{header}\" has no \"{Sep}Scenario\" suffix — treated as {Baseline}.");
            }

            // An empty scenario name comes from a header that ends with the separator, such as
            // "Bear::".
            if (scenName.Length == 0)
            {
                warnings.Add($"Column {c} has an empty scenario name — skipped.");
                continue;
            }

            // A column is kept only if its alternative name matches a model alternative, ignoring
            // case.
            if (!altByName.TryGetValue(altName, out var altId))
            {
                warnings.Add($"No alternative named \"{altName}\" (column \"{header}\") — skipped.");
                continue;
            }

            columns.Add(new ScenarioColumn(c, altId, scenName));
        }

        if (columns.Count == 0)
            errors.Add("No valid scenario columns found. Headers must be Alternative::Scenario (e.g. Bear::Baseline).");

        return columns;
    }

    /// <summary>
    /// Returns no scenario sets but keeps every warning and error collected so far.
    /// </summary>
    private static ScenarioWorkbookImport Fail(
        ImmutableArray<string>.Builder warnings,
        ImmutableArray<string>.Builder errors,
        string? sourceFileName) =>
        new(ImmutableArray<ScenarioRatingSet>.Empty, warnings.ToImmutable(), errors.ToImmutable(), sourceFileName);
}
