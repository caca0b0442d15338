namespace Valnevik.Core.Modeling.Analysis;

/// <summary>
/// Value μ(x) in [0, 1] of a raw scale value: 0 at the worst end, 1 at the best end, where the best
/// value may lie below the worst. Linear when the function is null or not defined; a defined
/// function uses the shape the model holds, with the curve-type numbers of the .ixrovik files.
/// </summary>
public static class ValueFunctionEvaluator
{
    private const int ExponentialCurveType = 8;
    private const int CustomPointsCurveType = 10;

    public static double Evaluate(ValnevikValueFunction? vf, double best, double worst, double x)
    {
        double Position(double raw) => best == worst ? 0 : (raw - worst) / (best - worst);
        double value = Position(x);
        if (vf is { IsDefined: true, CurveType: CustomPointsCurveType } && vf.CustomPoints.Length > 0)
        {
            // Piecewise linear through the points in X order, flat beyond the first and last.
            var pts = vf.CustomPoints.OrderBy(p => p.X).ToArray();
            value = x <= pts[0].X ? pts[0].Value : pts[^1].Value;
            for (int i = 1; i < pts.Length; i++)
            {
                if (x >= pts[i - 1].X && x <= pts[i].X)
                {
                    double span = pts[i].X - pts[i - 1].X;
                    value = span == 0 ? pts[i].Value
                        : pts[i - 1].Value + (x - pts[i - 1].X) / span * (pts[i].Value - pts[i - 1].Value);
                    break;
                }
            }
        }
        else if (vf is { IsDefined: true, CurveType: ExponentialCurveType })
        {
            // Natural exponential through the reference point; the coefficient is the growth rate
            // per whole worst-to-best span.
            value = vf.ExpReferenceValue * Math.Exp(vf.ExpCoefficient * (value - Position(vf.ExpReferenceX)));
        }
        return Math.Clamp(value, 0, 1);
    }

    /// <summary>
    /// The raw value whose μ equals <paramref name="target"/>, searched from
    /// <paramref name="startX"/> toward the end of the scale the target lies in; null when the
    /// target cannot be reached on that side.
    /// </summary>
    public static double? Invert(ValnevikValueFunction? vf, double best, double worst, double target, double startX)
    {
        const double tolerance = 1e-9;
        double start = Evaluate(vf, best, worst, startX);
        if (Math.Abs(start - target) <= tolerance) return startX;
        double end = target > start ? best : worst;
        double f(double x) => Evaluate(vf, best, worst, x) - target;
        if (Math.Sign(f(end)) == Math.Sign(f(startX)) && Math.Abs(f(end)) > tolerance) return null;
        double lo = startX, hi = end;
        for (int i = 0; i < 200 && Math.Abs(hi - lo) > tolerance * Math.Max(1, Math.Abs(hi)); i++)
        {
            double mid = (lo + hi) / 2;
            if (Math.Sign(f(mid)) == Math.Sign(f(lo))) lo = mid; else hi = mid;
        }
        return (lo + hi) / 2;
    }
}
