/*
 * Builds a CSV ratings template: three comment lines, a header of Criterion, XID and one column
 * per alternative, then one row per leaf block holding each stored rating or an empty cell.
 * Ratings are matched by (block id, alternative id); verbal-scale leaves show a scale label,
 * others a number. Text cells go through Escape.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Valnevik.Core.Modeling.Exporters
{
    /// <summary>
    /// Produces a wide-format ratings template (criteria down the rows, alternatives across the columns)
    /// as a CSV string. Existing ratings are filled in; missing ones are left empty.
    /// </summary>
    public static class RatingsCsvExporter
    {
        public static string BuildWideTemplate(ValnevikModel model)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("# Ratings template — fill empty cells, then File ▸ Import Ratings (CSV)");
            sb.AppendLine("# Layout: column A = criterion name; column B = XID (optional, a stronger match key that");
            sb.AppendLine("# survives criterion renames — leave blank to match by name); other columns = alternative names.");

            // An empty or default alternatives array returns the header alone, with no criterion
            // rows even if leaves exist.
            if (model.Alternatives.IsDefaultOrEmpty)
            {
                sb.AppendLine("Criterion,XID");
                return sb.ToString();
            }

            sb.Append("Criterion,XID");
            foreach (ValnevikAlternative alt in model.Alternatives)
            {
                sb.Append(',');
                sb.Append(Escape(alt.Name));
            }
            sb.AppendLine();

            // A duplicate (block, alternative) pair in Ratings makes ToDictionary throw.
            Dictionary<(int BlockId, int AlternativeId), double> lookup = model.Ratings.IsDefaultOrEmpty
                ? new Dictionary<(int, int), double>()
                : model.Ratings.ToDictionary(r => (r.CriterionBlockId, r.AlternativeId), r => r.RawWeight);

            // Leaves are blocks below level 0 with no children, ordered by level, then vertical
            // position, then name.
            foreach (ValnevikHBlock leaf in model.Blocks
                        .Where(b => b.Level > 0 && (b.Children.IsDefaultOrEmpty || b.Children.Length == 0))
                        .OrderBy(b => b.Level)
                        .ThenBy(b => b.VerticalPos)
                        .ThenBy(b => b.Name)
                        .ToList()
                        )
            {
                sb.Append(Escape(leaf.Name));
                sb.Append(',');
                sb.Append(Escape(leaf.Xid ?? ""));

                foreach (ValnevikAlternative alt in model.Alternatives)
                {
                    // The comma is written even when no rating exists, so every row keeps one cell
                    // per alternative.
                    sb.Append(',');
                    if (lookup.TryGetValue((leaf.Id, alt.Id), out double raw))
                    {
                        sb.Append(FormatRaw(model, leaf, raw));
                    }
                }

                sb.AppendLine();
            }

            return sb.ToString();
        }

        private static string FormatRaw(ValnevikModel model, ValnevikHBlock leaf, double raw)
        {
            if (leaf.ScaleType == "Verbal" && leaf.ScaleIndex is int vi)
            {
                ValnevikVerbalScale? scale = model.Scales.OfType<ValnevikVerbalScale>().FirstOrDefault(s => s.Index == vi);
                if (scale != null)
                {
                    // Math.Round rounds halves to even: 1.6 gives 2 and 2.5 gives 2. Indexes
                    // outside Items fall through to the numeric form.
                    int rounded = (int)Math.Round(raw);
                    if (rounded >= 0 && rounded < scale.Items.Length)
                    {
                        return Escape(scale.Items[rounded]);
                    }
                }
            }

            // Invariant culture with up to three decimals, so 3.14159 becomes "3.142" and 2.0
            // becomes "2".
            return raw.ToString("0.###", CultureInfo.InvariantCulture);
        }

        private static string Escape(string value)
        {
            // Quotes are doubled inside the wrapping quotes, so a"b becomes "a""b".
            if (value.Contains(',') || value.Contains('"') || value.Contains('\n') || value.Contains('\r'))
            {
                return "\"" + value.Replace("\"", "\"\"") + "\"";
            }
            return value;
        }
    }
}
