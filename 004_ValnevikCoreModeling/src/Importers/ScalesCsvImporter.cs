using System.Collections.Immutable;
using System.Globalization;
using System.Text;
using Valnevik.Core.Modeling.Commands;

namespace Valnevik.Core.Modeling.Importers;

/// <summary>
/// Imports numeric scales from a spreadsheet CSV: range (worst→best), direction, name, units per scale.
/// </summary>
/// <remarks>
/// <para>
/// <b>Columns</b> (header is case-insensitive; first match wins):
/// <list type="bullet">
///   <item><description><c>Lowest Criterion Name</c> | <c>Criterion</c> | <c>Criterion Name</c> |
///     <c>Name of Criterion</c> | <c>Attribute</c> — which <i>criterion</i> the scale is attached to. When none of
///     these headers is present, the first column is taken as the criterion.</description></item>
///   <item><description><c>Lowest Criterion XID</c> | <c>Criterion XID</c> | <c>XID</c> (optional) — the criterion's
///     XID; tried before the criterion name.</description></item>
///   <item><description><c>Name</c> | <c>Scale Name</c> | <c>Scale</c> (optional) — the Numeric scale's own name.
///     Blank ⇒ an existing scale keeps its name, a new scale takes the criterion name. If the name column is the
///     criterion column it is ignored.</description></item>
///   <item><description><c>Units</c> | <c>Unit</c> (optional).</description></item>
///   <item><description><c>Slope</c> | <c>Direction</c> (optional) — non-negative number = higher is good. Blank ⇒
///     inherit the existing scale's direction, or <c>+1</c> for a brand-new scale.</description></item>
///   <item><description><c>Min</c> | <c>Minimum</c> | <c>Worst</c> AND <c>Max</c> | <c>Maximum</c> | <c>Best</c> —
///     the range. <b>Both</b> columns are required; without them a warning is raised, newly created scales
///     default to 0–100 and existing ones are left untouched.</description></item>
/// </list>
/// </para>
/// <para>
/// <b>Matching:</b> each row addresses a leaf criterion. If that criterion has no Numeric scale yet, a new one is
/// created and attached to it. A row whose range would narrow an existing scale either keeps the wider bounds
/// (when asked to) or raises an off-range warning.
/// </para>
/// </remarks>
public static class ScalesCsvImporter
{
    /// <summary>Build an import plan from CSV text.</summary>
    public static ScalesImportPlan Plan(ValnevikModel model, string csvText, bool keepWiderBounds)
    {
        var warnings = ImmutableArray.CreateBuilder<string>();
        var diagnostics = ImmutableArray.CreateBuilder<string>();
        var updates = ImmutableArray.CreateBuilder<ScaleUpdatePlan>();
        var offRangeWarnings = ImmutableArray.CreateBuilder<string>();

        var rows = ParseRows(csvText);
        // An empty file or a file with only a header lands here.
        if (rows.Count < 2)
        {
            diagnostics.Add("The scales file has no data rows.");
            return new ScalesImportPlan(updates.ToImmutable(), 0, 0, 0, offRangeWarnings.ToImmutable(), warnings.ToImmutable(), diagnostics.ToImmutable());
        }

        var header = rows[0].Select(h => h.Trim().ToLowerInvariant()).ToList();
        // This returns the leftmost column matching any of the aliases, or −1 if none match.
        int Col(params string[] names) => header.FindIndex(h => names.Contains(h));

        int critCol = Col("lowest criterion name", "criterion", "criterion name", "name of criterion", "attribute");
        if (critCol < 0) critCol = 0;   // whatever the sheet was derived from, the first column is the criterion
        int xidCol = Col("lowest criterion xid", "criterion xid", "xid");
        int nameCol = Col("name", "scale name", "scale");
        int unitsCol = Col("units", "unit");
        int slopeCol = Col("slope", "direction");
        int minCol = Col("min", "minimum", "worst");
        int maxCol = Col("max", "maximum", "best");

        // A scale sheet derived elsewhere commonly has only ONE name column, which is then the criterion's.
        if (nameCol == critCol) nameCol = -1;

        var hasRange = minCol >= 0 && maxCol >= 0;
        if (!hasRange)
            warnings.Add("No Min/Max columns found — newly created scales default to the 0–100 range; existing scales are left unchanged.");

        // only leaf criteria
        var leaves = model.Blocks.Where(b => b.Children.IsDefaultOrEmpty || b.Children.Length == 0).ToList();
        var byXid = new Dictionary<string, ValnevikHBlock>(StringComparer.OrdinalIgnoreCase);
        var byName = new Dictionary<string, ValnevikHBlock>(StringComparer.OrdinalIgnoreCase);
        foreach (var b in leaves)
        {
            // TryAdd keeps the first leaf for each XID or name, compared case-insensitively, so
            // later duplicates can't be reached by that key.
            if (!string.IsNullOrWhiteSpace(b.Xid)) byXid.TryAdd(b.Xid.Trim(), b);
            byName.TryAdd(b.Name.Trim(), b);
        }
        // A repeated Index among numeric scales makes ToDictionary throw.
        var scalesByIndex = model.Scales.OfType<ValnevikNumericScale>().ToDictionary(s => s.Index);
        // next 1-based ScaleIndex after the highest one in use
        int nextIndex = scalesByIndex.Count == 0 ? 1 : Math.Max(1, scalesByIndex.Keys.Max() + 1);

        int changed = 0, created = 0, skipped = 0;
        var setIndices = new HashSet<int>();
        var newLeaves = new HashSet<int>();   // a new leaf can appear on several sheet rows; create its scale once

        for (int r = 1; r < rows.Count; r++)
        {
            var row = rows[r];
            string critStr = Get(row, critCol).Trim();
            string xidStr = xidCol >= 0 ? Get(row, xidCol).Trim() : "";
            // Rows with neither criterion nor XID are ignored and not counted as skipped.
            if (critStr.Length == 0 && xidStr.Length == 0) continue;

            // criterion: the lowest-level XID when it exists, otherwise the sheet's criterion Name
            ValnevikHBlock? leaf;
            // An XID with no match falls back to the name instead of skipping the row.
            if (xidStr.Length > 0 && byXid.TryGetValue(xidStr, out var hit)) leaf = hit;
            else leaf = critStr.Length > 0 ? byName.GetValueOrDefault(critStr) : null;
            // Unmatched rows are only counted; no warning text is added for them.
            if (leaf is null) { skipped++; continue; }

            bool hasScale = false;
            ValnevikNumericScale? existing = null;
            int existingIndex = -1;
            if (leaf.ScaleType == "Numeric" && leaf.ScaleIndex is int si && scalesByIndex.TryGetValue(si, out var found))
            {
                hasScale = true;
                existing = found;
                existingIndex = si;
            }

            // parse the row's bounds up front; blank or unparseable ⇒ no range change
            double rowMin = 0, rowMax = 0;
            // Equal Min and Max count as no range, as do blank or unparseable cells. If Min fails
            // to parse, Max is never read and rowMax stays 0.
            bool rangeChanged = hasRange && TryNum(Get(row, minCol), out rowMin) && TryNum(Get(row, maxCol), out rowMax) && rowMin != rowMax;
            // An existing scale is left alone unless this row has a usable range, so a name, units
            // or slope given on that row are dropped too. New scales go on with the default 0–100.
            if (!rangeChanged && hasScale) { skipped++; continue; }   // existing scale with no range on this row

            // Min and Max may come in either order; the slope alone decides which end is best. For
            // example, Min 80, Max 20 with slope −1 gives worst 80 and best 20.
            double lo = rangeChanged ? Math.Min(rowMin, rowMax) : 0;
            double hi = rangeChanged ? Math.Max(rowMin, rowMax) : 100;
            // direction: the row's own slope, else the scale's, else +1 for a brand-new scale
            double direction = slopeCol >= 0 && TryNum(Get(row, slopeCol), out double dv) ? dv
                             : hasScale ? (existing!.BestValue >= existing.WorstValue ? +1 : -1)
                             : +1;

            // scale name: the sheet's; else an existing scale keeps its own; else default to the criterion's
            string nm = nameCol >= 0 ? Get(row, nameCol).Trim() : "";
            string newName = nm.Length > 0 ? nm : hasScale ? existing!.Name : leaf.Name;
            string? newUnits = unitsCol >= 0 ? Get(row, unitsCol).Trim() : hasScale ? existing!.Units : null;
            // A blank units cell keeps the existing units, and a new scale gets null.
            if (string.IsNullOrEmpty(newUnits)) newUnits = hasScale ? existing!.Units : null;

            if (hasScale)
            {
                // existing scale: keep the wider bounds if asked to, otherwise warn when the range narrows
                double oldLo = Math.Min(existing!.BestValue, existing.WorstValue);
                double oldHi = Math.Max(existing.BestValue, existing.WorstValue);
                // Past the skip above, rangeChanged is always true in this branch. For example,
                // old 0–100 and new 10–100 tightens, but new −5–120 does not.
                bool tightens = lo > oldLo || hi < oldHi;   // new range does not cover the old one
                // Only the outer bounds are kept, even when the ranges only partly overlap. For
                // example, old 0–100 and new 50–150 become 0–150.
                if (rangeChanged && tightens && keepWiderBounds) { lo = Math.Min(lo, oldLo); hi = Math.Max(hi, oldHi); }

                // A slope of exactly 0 counts as higher-is-good.
                double posWorst = direction >= 0 ? lo : hi;
                double posBest = direction >= 0 ? hi : lo;
                // Each repeat row still adds its own update, and Apply runs them in order, so the
                // last row's values end up on the scale.
                if (!setIndices.Add(existingIndex)) warnings.Add($"Scale {existingIndex} was set by more than one row — the last row wins.");
                if (rangeChanged && tightens && !keepWiderBounds)
                    offRangeWarnings.Add($"\"{leaf.Name}\": new range {lo}–{hi} is tighter than the current {oldLo}–{oldHi} — existing off-range ratings may not fit.");
                updates.Add(new(existingIndex, leaf.Name, newName, newUnits, posBest, posWorst, existing.BestValue, existing.WorstValue, rangeChanged && tightens && !keepWiderBounds, false, LeafBlockId: leaf.Id));
                changed++;
            }
            else if (!newLeaves.Add(leaf.Id))
            {
                warnings.Add($"\"{leaf.Name}\": a scale was already created by an earlier row — this row was skipped.");
                skipped++;                 // the scale already exists in the plan; this row's range/units/name are not used
            }
            else
            {
                // criterion has no scale yet → create one
                double posWorst = direction >= 0 ? lo : hi;
                double posBest = direction >= 0 ? hi : lo;
                // Indices are only used up by creations, so new scales get consecutive numbers.
                // For example, existing 1, 3 and 7 give 8, 9 and so on.
                int idx = nextIndex++;
                updates.Add(new(idx, leaf.Name, newName, newUnits, posBest, posWorst, posBest, posWorst, false, IsNew: true, LeafBlockId: leaf.Id));
                changed++; created++;
            }
        }

        return new ScalesImportPlan(updates.ToImmutable(), changed, created, skipped,
            offRangeWarnings.ToImmutable(), warnings.ToImmutable(), diagnostics.ToImmutable());
    }

    /// <summary>Apply a plan: each update becomes an <see cref="UpdateNumericScaleCommand"/>, each new one a
    /// create + assign pair.</summary>
    public static ValnevikModel Apply(ValnevikModel model, ScalesImportPlan plan)
    {
        var working = model;
        foreach (var u in plan.ScaleUpdates)
        {
            if (u.IsNew)
            {
                // The create runs before the assign that refers to the same index.
                working = new CreateNumericScaleCommand
                {
                    Index = u.ScaleIndex,
                    Name = u.NewName,
                    BestValue = u.NewBest,
                    WorstValue = u.NewWorst,
                    Units = u.NewUnits
                }.Apply(working);
                working = new AssignScaleCommand
                {
                    BlockId = u.LeafBlockId,
                    ScaleIndex = u.ScaleIndex,
                    ScaleType = "Numeric"
                }.Apply(working);
                continue;
            }
            working = new UpdateNumericScaleCommand
            {
                Index = u.ScaleIndex,
                BestValue = u.NewBest,
                WorstValue = u.NewWorst,
                Name = u.NewName,
                Units = u.NewUnits
            }.Apply(working);
        }
        return working;
    }

    /// <summary>
    /// Invariant culture is used, so "1,5" fails and counts as blank, while exponents such as "1e3"
    /// parse.
    /// </summary>
    private static bool TryNum(string s, out double v) => double.TryParse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out v);

    /// <summary>
    /// A missing column or a short row reads as an empty string.
    /// </summary>
    private static string Get(List<string> row, int col) => col < 0 || col >= row.Count ? "" : row[col];

    /// <summary>Parse CSV text into rows of fields; handles quoted fields and "" escapes; skips blank and
    /// "#"-comment rows.</summary>
    private static List<List<string>> ParseRows(string text)
    {
        if (text.Length > 0 && text[0] == '\uFEFF') text = text[1..];   // BOM
        var rows = new List<List<string>>();
        var row = new List<string>();
        var field = new StringBuilder();
        bool quoted = false;
        for (int i = 0; i < text.Length; i++)
        {
            char c = text[i];
            if (quoted)
            {
                if (c == '"')
                {
                    if (i + 1 < text.Length && text[i + 1] == '"') { field.Append('"'); i++; }
                    else quoted = false;
                }
                else field.Append(c);
                continue;
            }
            // Commas and newlines inside quotes stay part of the field.
            if (c == '"') { quoted = true; continue; }
            if (c == ',') { row.Add(field.ToString()); field.Clear(); continue; }
            // A CR outside quotes is dropped so that CRLF ends rows just like LF.
            if (c == '\r') continue;
            if (c == '\n') { row.Add(field.ToString()); field.Clear(); rows.Add(row); row = []; continue; }
            field.Append(c);
        }
        // This flushes a last row that has no trailing newline.
        if (field.Length > 0 || row.Count > 0) { row.Add(field.ToString()); rows.Add(row); }
        // Filtering runs after parsing, so if the header row is blank or starts with '#' it is
        // dropped, and the next row becomes the header.
        rows.RemoveAll(r => r.All(string.IsNullOrWhiteSpace) || (r.Count > 0 && r[0].TrimStart().StartsWith('#')));
        return rows;
    }
}
