/*
 * Maps parent weights between three numeric scales and normalizes raw weights into priorities that
 * sum to one; InferPreset picks a scale from the largest weight, and Range supplies the bounds
 * that Clip and RescaleValue use.
 */
using Valnevik.Core.Modeling;

namespace Valnevik.Core.Modeling.Support;

public static class ParentWeightCalculator
{
    /// <summary>
    /// Any preset other than ZeroToTen or ZeroToOne gets 0 to 100.
    /// </summary>
    public static (double Minimum, double Maximum) Range(ValnevikParentWeightScalePreset preset)
    {
        var (min, max) = preset switch
        {
            ValnevikParentWeightScalePreset.ZeroToTen => (0, 10),
            ValnevikParentWeightScalePreset.ZeroToOne => (0, 1),
            _ => (0, 100)
        };
        return (min, max);
    }

    public static ValnevikParentWeightScalePreset InferPreset(IEnumerable<double> rawWeights)
    {
        // An empty sequence gives 0 and so ZeroToOne; the 0.0001 margin keeps 1.00005 on the
        // smaller scale.
        var maximum = rawWeights.DefaultIfEmpty(0).Max();
        if (maximum <= 1.0001)
        {
            return ValnevikParentWeightScalePreset.ZeroToOne;
        }
        if (maximum <= 10.0001)
        {
            return ValnevikParentWeightScalePreset.ZeroToTen;
        }
        return ValnevikParentWeightScalePreset.ZeroToHundred;
    }

    public static double Clip(double value, ValnevikParentWeightScalePreset preset)
    {
        var (minimum, maximum) = Range(preset);
        return Math.Clamp(value, minimum, maximum);
    }

    public static double RescaleValue(double value, ValnevikParentWeightScalePreset from, ValnevikParentWeightScalePreset to)
    {
        var (fromMin, fromMax) = Range(from);
        var (toMin, toMax) = Range(to);
        if (fromMax <= fromMin)
        {
            return toMin;
        }

        // No clipping: 5 from ZeroToTen to ZeroToHundred gives ratio 0.5 and 50.
        var ratio = (value - fromMin) / (fromMax - fromMin);
        return toMin + (ratio * (toMax - toMin));
    }

    public static IReadOnlyList<double> ComputePriorities(IReadOnlyList<double?> rawWeights)
    {
        var count = rawWeights.Count;
        if (count == 0)
        {
            return Array.Empty<double>();
        }

        // One missing weight makes all items equal, e.g. three items get 1/3 each.
        if (!rawWeights.All(w => w.HasValue))
        {
            return Enumerable.Repeat(1d / count, count).ToArray();
        }

        // Negatives count as zero, so [2, -1, 6] sums to 8 and gives [0.25, 0, 0.75].
        var positives = rawWeights
            .Select(w => Math.Max(0d, w!.Value))
            .ToArray();
        var sum = positives.Sum();
        if (sum <= 0)
        {
            return Enumerable.Repeat(1d / count, count).ToArray();
        }

        return positives.Select(w => w / sum).ToArray();
    }

    public static IReadOnlyList<double> ComputePrioritiesForSave(IReadOnlyList<double> rawWeights)
    {
        // No nulls here, so only the negative and zero-sum rules apply.
        return ComputePriorities(rawWeights.Select(w => (double?)w).ToList());
    }
}
