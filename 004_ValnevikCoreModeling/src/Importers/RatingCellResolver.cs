/*
 * Turns one raw rating-cell string into a ValnevikAlternativeRating according to the leaf's scale:
 * numeric scales go through the value function, verbal scales map labels by position, and leaves
 * with no matching scale take a number clamped to [0,1]. TryResolve builds index-keyed scale
 * dictionaries from the model and calls Resolve with no uncertainty and a fresh orientation flag.
 * Resolve takes the dictionaries and flag as parameters, so a caller reusing one flag across cells
 * gets the orientation note only once. Unusable cells return null and add a message to the
 * caller's warnings list.
 */
using System.Globalization;
using Valnevik.Core.Modeling.Analysis;

namespace Valnevik.Core.Modeling.Importers;

public static class RatingCellResolver
{
    /// <summary>
    /// Resolves a single rating cell against the model's scales.
    /// </summary>
    public static ValnevikAlternativeRating? TryResolve(
        ValnevikModel model, ValnevikHBlock leaf, int altId, string rawValue,
        RatingsCsvImportMode mode, IList<string> warnings)
    {
        string raw = rawValue.Trim();
        if (raw.Length == 0) return null;

        // ToDictionary throws if two scales of the same kind share an Index.
        var numeric  = model.Scales.OfType<ValnevikNumericScale>().ToDictionary(x => x.Index);
        var verbal   = model.Scales.OfType<ValnevikVerbalScale>() .ToDictionary(x => x.Index);
        // Because this flag is new on every call, each TryResolve call on a verbal label can add
        // the orientation note again.
        bool note = false;
        return Resolve(leaf, altId, raw, null, numeric, verbal, mode, warnings, ref note);
    }

    internal static ValnevikAlternativeRating? Resolve(
        ValnevikHBlock leaf, int altId, string rawValue,
        ValnevikUncertainty? unc,
        IReadOnlyDictionary<int, ValnevikNumericScale> numericScales,
        IReadOnlyDictionary<int, ValnevikVerbalScale> verbalScales,
        RatingsCsvImportMode mode, IList<string> warnings,
        ref bool verbalOrientationNoted)
    {
        string raw = rawValue.Trim();
        if (raw.Length == 0) return null;

        // If the index is unset or not in the dictionary, the cell falls through to the verbal
        // check and then to the no-scale branch.
        if (leaf.ScaleType == "Numeric" && leaf.ScaleIndex is int ni &&
            numericScales.TryGetValue(ni, out var ns))
        {
            if (!TryNum(raw, out double v)) { warnings.Add($"\"{leaf.Name}\": value \"{raw}\" is not a number (numeric scale) — skipped."); return null; }
            if (mode == RatingsCsvImportMode.WindowValues)
            {
                // Min/Max allow scales whose best value is below the worst, e.g. best 0 and worst
                // 10 gives range 0–10; in other modes out-of-range values pass unclamped.
                double lo = Math.Min(ns.BestValue, ns.WorstValue), hi = Math.Max(ns.BestValue, ns.WorstValue);
                if (v < lo || v > hi) warnings.Add($"\"{leaf.Name}\": \"{v}\" clipped to scale range {lo}–{hi}.");
                v = Math.Clamp(v, lo, hi);
            }
            // PVector is the value-function result; RawWeight keeps the number itself.
            double pVector = ValueFunctionEvaluator.Evaluate(leaf.ValueFunction, ns.BestValue, ns.WorstValue, v);
            return new ValnevikAlternativeRating(leaf.Id, altId, pVector, v, unc);
        }
        if (leaf.ScaleType == "Verbal" && leaf.ScaleIndex is int vi && verbalScales.TryGetValue(vi, out var vs))
        {
            int pos = -1;
            // Labels match case-insensitively and the first match wins.
            for (int i = 0; i < vs.Items.Length; i++)
                if (string.Equals(vs.Items[i], raw, StringComparison.OrdinalIgnoreCase)) { pos = i; break; }
            if (pos >= 0)
            {
                // With 5 items, position 2 gives PVector 0.5 and RawWeight 2. A single-item scale
                // always scores 0.
                int itemCount = vs.Items.Length;
                double position   = pos;                                             //  0..itemCount-1
                double normalized = itemCount > 1 ? (double)pos / (itemCount - 1) : 0; // 0..1
                if (!verbalOrientationNoted) { warnings.Add("Verbal values mapped by scale position (assumed ordered worst→best). Reverse the scale's items if a label scored the wrong direction."); verbalOrientationNoted = true; }
                return new ValnevikAlternativeRating(leaf.Id, altId, PVector: normalized, RawWeight: position, unc);
            }
            // A number that matches no label is clamped silently, e.g. "1.7" gives PVector and
            // RawWeight 1.
            if (TryNum(raw, out double raw2)) { var c2 = Math.Clamp(raw2, 0, 1); return new ValnevikAlternativeRating(leaf.Id, altId, c2, c2, unc); }
            warnings.Add($"\"{leaf.Name}\": \"{raw}\" is not one of the verbal scale's levels — skipped.");
            return null;
        }
        // no scale: raw number → Set value [0,1], same both
        if (!TryNum(raw, out double rv)) { warnings.Add($"\"{leaf.Name}\": value \"{raw}\" is not a number (no scale assigned) — skipped."); return null; }
        // For example, "-0.2" adds this warning and yields 0.
        if (rv < 0 || rv > 1) warnings.Add($"\"{leaf.Name}\": has no scale, so \"{raw}\" was clamped to [0,1].");
        double c = Math.Clamp(rv, 0, 1);
        return new ValnevikAlternativeRating(leaf.Id, altId, c, c, unc);
    }

    /// <summary>
    /// Invariant culture means "0,5" fails to parse, while "1e-1" parses as 0.1.
    /// </summary>
    private static bool TryNum(string s, out double value)
        => double.TryParse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
}
