namespace Valnevik.Core.Modeling.Support;

/// <summary>
/// Priorities of a pairwise comparison matrix. Cells use the engine's stored encoding: a signed
/// judgment from -8 to 8, 0 meaning equal and the 99 marker also meaning 0; values outside are
/// clamped. A cell v at row i, column j says child i is (v + 1) times as important as child j when
/// v is positive and 1 / (1 - v) times when negative. Each row's weight is the geometric mean of
/// its ratios, and the weights are then normalised as the engine normalises raw weights: each over
/// their sum, or equal shares when the sum is zero.
/// </summary>
public static class PairwiseWeightCalculator
{
    public static IReadOnlyList<double> ComputePrioritiesForSave(IReadOnlyList<IReadOnlyList<int>> rows)
    {
        var weights = rows.Select(row => row.Count == 0
            ? 0d
            : Math.Exp(row.Average(v => Math.Log(Ratio(v)))))
            .ToList();
        return ParentWeightCalculator.ComputePrioritiesForSave(weights);
    }

    private static double Ratio(int judgment)
    {
        var v = Math.Clamp(judgment == 99 ? 0 : judgment, -8, 8);
        return v >= 0 ? v + 1 : 1d / (1 - v);
    }
}
