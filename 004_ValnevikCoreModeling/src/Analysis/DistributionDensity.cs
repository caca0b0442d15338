/*
 * Turns an uncertainty description into a probability density curve and a small inline SVG preview
 * of it. Pdf dispatches on the distribution type to one density function per shape. PlotRange
 * picks the x interval worth drawing. BuildPreviewSvg calls PlotRange, samples Pdf across that
 * interval and maps the samples into a fixed chart frame scaled to the full scale range. A null
 * uncertainty or type None gives density 0 and a placeholder label instead of a curve.
 */
using System.Globalization;

namespace Valnevik.Core.Modeling.Analysis;

/// <summary>UI-friendly PDF for simple distributions.</summary>
public static class DistributionDensity
{
    public static double Pdf(ValnevikUncertainty u, double x)
    {
        if (u == null || u.Type == ValnevikDistributionType.None)
        {
            return 0;
        }

        // Types without a branch here fall to 0, so they draw as a flat line.
        return u.Type switch
        {
            ValnevikDistributionType.Uniform => PdfUniform(u, x),
            ValnevikDistributionType.Triangle => PdfTriangle(u, x),
            ValnevikDistributionType.Normal => PdfNormal(u, x),
            ValnevikDistributionType.Lognormal => PdfLognormal(u, x),
            _ => 0
        };
    }

    public static (double Min, double Max) PlotRange(ValnevikUncertainty u, double scaleMin, double scaleMax)
    {
        double min = Math.Min(scaleMin, scaleMax);
        double max = Math.Max(scaleMin, scaleMax);
        if (u == null || u.Type == ValnevikDistributionType.None)
        {
            return (min, max);
        }

        // A fully bounded Uniform returns its own bounds even when they lie beyond the scale;
        // BuildPreviewSvg later clamps pixel positions to the axis.
        if (u.Type == ValnevikDistributionType.Uniform && u.HasLower && u.HasUpper)
        {
            return (Math.Min(u.Lower, u.Upper), Math.Max(u.Lower, u.Upper));
        }

        if (u.Type == ValnevikDistributionType.Triangle)
        {
            double a = u.HasLower ? u.Lower : min;
            double c = u.HasUpper ? u.Upper : max;
            return (Math.Min(a, c), Math.Max(a, c));
        }

        if (u.Type is ValnevikDistributionType.Normal or ValnevikDistributionType.Lognormal)
        {
            // The 1e-9 floor keeps a zero or negative StdDev from collapsing the span. For
            // Lognormal, Mean and StdDev describe log x, so the centre is exp(Mean) and four
            // standard deviations are scaled by it; e.g. Mean 0 and StdDev 0.5 on a 0..10 scale
            // give centre 1, span 2 and range (0, 3).
            double sd = Math.Max(u.StdDev, 1e-9);
            double span = u.Type == ValnevikDistributionType.Normal ? 4.0 * sd : 4.0 * sd * Math.Exp(u.Mean);
            double center = u.Type == ValnevikDistributionType.Normal ? u.Mean : Math.Exp(u.Mean);
            min = Math.Max(min, center - span);
            max = Math.Min(max, center + span);
            if (u.HasLower)
            {
                min = Math.Max(min, LowerBound(u));
            }
            if (u.HasUpper)
            {
                max = Math.Min(max, UpperBound(u));
            }
        }

        // An empty or inverted result, e.g. bounds lying wholly outside the scale, becomes a
        // width-1 interval starting at min.
        return min < max ? (min, max) : (min, min + 1);
    }

    public static string BuildPreviewSvg(
        ValnevikUncertainty u,
        double scaleMin,
        double scaleMax,
        int width = 220,
        int height = 72)
    {
        const int pad = 6;
        const int axisW = 28;
        const int axisH = 18;
        // With the default 220x72 size the plot area is 186 by 48 pixels, leaving a 28-pixel strip
        // on the left and an 18-pixel strip below for the labels.
        double w = width - axisW - pad;
        double h = height - pad - axisH;
        var inv = CultureInfo.InvariantCulture;
        (double xMin, double xMax) = PlotRange(u, scaleMin, scaleMax);
        if (xMax <= xMin)
        {
            xMax = xMin + 1;
        }

        // n intervals give 49 samples, and yMax lets the tallest sample reach the top of the plot
        // area.
        const int n = 48;
        var pts = new double[n + 1];
        double yMax = 0;
        for (int i = 0; i <= n; i++)
        {
            double x = xMin + (xMax - xMin) * i / n;
            pts[i] = Pdf(u, x);
            yMax = Math.Max(yMax, pts[i]);
        }

        // All-zero samples would make Y divide by zero; using 1 draws them flat on the baseline.
        if (yMax <= 0)
        {
            yMax = 1;
        }

        // X maps over the whole scale rather than the plot range, so a narrow curve sits at its
        // true position along the axis; Y puts density 0 on the baseline y0 and yMax at the top
        // padding.
        double X(double p) => axisW + (p - scaleMin) / (scaleMax - scaleMin) * w;
        double Y(double d) => pad + h - d / yMax * h;

        var sb = new System.Text.StringBuilder();
        sb.Append($"<svg xmlns='http://www.w3.org/2000/svg' width='{width}' height='{height}' style='display:block'>");
        sb.Append($"<rect x='0' y='0' width='{width}' height='{height}' fill='#fafbfc' rx='4'/>");
        double y0 = pad + h;
        sb.Append($"<line x1='{axisW}' y1='{y0}' x2='{axisW + w}' y2='{y0}' stroke='#c6cdd5' stroke-width='1'/>");
        sb.Append($"<text x='{axisW}' y='{height - 2}' font-size='8' fill='#5b6b7a'>{Fmt(scaleMin, inv)}</text>");
        sb.Append($"<text x='{axisW + w}' y='{height - 2}' font-size='8' fill='#5b6b7a' text-anchor='end'>{Fmt(scaleMax, inv)}</text>");

        if (u == null || u.Type == ValnevikDistributionType.None)
        {
            sb.Append($"<text x='{axisW + w / 2}' y='{pad + h / 2}' font-size='9' fill='#5b6b7a' text-anchor='middle'>No distribution</text>");
            sb.Append("</svg>");
            return sb.ToString();
        }

        var line = new System.Text.StringBuilder();
        var area = new System.Text.StringBuilder();
        // The filled area starts and ends on the baseline so the polygon closes under the curve.
        area.Append($"{Fmt(X(xMin), inv)},{Fmt(y0, inv)} ");
        for (int i = 0; i <= n; i++)
        {
            double px = X(xMin + (xMax - xMin) * i / n);
            px = Math.Clamp(px, axisW, axisW + w);
            line.Append($"{Fmt(px, inv)},{Fmt(Y(pts[i]), inv)} ");
            area.Append($"{Fmt(px, inv)},{Fmt(Y(pts[i]), inv)} ");
        }

        area.Append($"{Fmt(Math.Clamp(X(xMax), axisW, axisW + w), inv)},{Fmt(y0, inv)}");
        sb.Append($"<polygon points='{area}' fill='#1f6feb22' stroke='none'/>");
        sb.Append($"<polyline points='{line}' fill='none' stroke='#1f6feb' stroke-width='1.5'/>");
        (double lowerX, double upperX) = PlotRange(u, scaleMin, scaleMax);
        sb.Append($"<line x1='{Fmt(Math.Clamp(X(lowerX), axisW, axisW + w), inv)}' y1='{pad}' x2='{Fmt(Math.Clamp(X(lowerX), axisW, axisW + w), inv)}' y2='{y0}' stroke='#1976d2' stroke-width='1' stroke-dasharray='2,2' opacity='0.5'/>");
        sb.Append($"<line x1='{Fmt(Math.Clamp(X(upperX), axisW, axisW + w), inv)}' y1='{pad}' x2='{Fmt(Math.Clamp(X(upperX), axisW, axisW + w), inv)}' y2='{y0}' stroke='#1976d2' stroke-width='1' stroke-dasharray='2,2' opacity='0.5'/>");
        sb.Append("</svg>");
        return sb.ToString();
    }

    /// <summary>
    /// Invariant culture keeps a dot as the decimal separator in the SVG; e.g. 3.14159 gives "3.14"
    /// and 2.0 gives "2".
    /// </summary>
    private static string Fmt(double d, CultureInfo inv) => d.ToString("0.##", inv);

    private static double PdfUniform(ValnevikUncertainty u, double x)
    {
        if (!u.HasLower || !u.HasUpper)
        {
            return 0;
        }

        double lo = Math.Min(u.Lower, u.Upper);
        double hi = Math.Max(u.Lower, u.Upper);
        // Bounds work in either order, and a zero-width interval gives 0 instead of infinity; e.g.
        // bounds 2 and 6 give 0.25 anywhere in [2, 6].
        return x >= lo && x <= hi && hi > lo ? 1.0 / (hi - lo) : 0;
    }

    private static double PdfTriangle(ValnevikUncertainty u, double x)
    {
        double a = u.HasLower ? u.Lower : x;
        double b = u.HasUpper ? u.Upper : x;
        if (b <= a)
        {
            return 0;
        }

        // The mode is Mean clamped into [a, b], where the two linear sides peak at 2/(b - a); e.g.
        // with a 0, b 4 and mode 1, x 1 gives 0.5 and x 2 gives 1/3.
        double c = Math.Clamp(u.Mean, a, b);
        if (x < a || x > b)
        {
            return 0;
        }

        if (x <= c)
        {
            return c > a ? 2.0 * (x - a) / ((b - a) * (c - a)) : 0;
        }

        return b > c ? 2.0 * (b - x) / ((b - a) * (b - c)) : 0;
    }

    // With both bounds set they are min/maxed together, so reversed bounds still cut correctly;
    // a bound set alone is used as it is (the unset one is NaN and would make Min/Max NaN).
    private static double LowerBound(ValnevikUncertainty u) => u.HasUpper ? Math.Min(u.Lower, u.Upper) : u.Lower;

    private static double UpperBound(ValnevikUncertainty u) => u.HasLower ? Math.Max(u.Lower, u.Upper) : u.Upper;

    private static double PdfNormal(ValnevikUncertainty u, double x)
    {
        double s = Math.Max(u.StdDev, 1e-9);
        double z = (x - u.Mean) / s;
        double f = Math.Exp(-0.5 * z * z) / (s * Math.Sqrt(2 * Math.PI));
        // Only points outside the set bounds are zeroed; inside them the curve keeps its
        // untruncated height.
        if ((u.HasLower || u.HasUpper) && (x < (u.HasLower ? LowerBound(u) : double.NegativeInfinity)
            || x > (u.HasUpper ? UpperBound(u) : double.PositiveInfinity)))
        {
            return 0;
        }

        return f;
    }

    private static double PdfLognormal(ValnevikUncertainty u, double x)
    {
        // Density is zero for x <= 0, and returning early keeps Math.Log away from non-positive
        // input.
        if (x <= 0)
        {
            return 0;
        }

        double s = Math.Max(u.StdDev, 1e-9);
        // The extra x in the denominator comes from changing the variable from log x to x.
        double z = (Math.Log(x) - u.Mean) / s;
        double f = Math.Exp(-0.5 * z * z) / (x * s * Math.Sqrt(2 * Math.PI));
        if ((u.HasLower || u.HasUpper) && (x < (u.HasLower ? LowerBound(u) : 0)
            || x > (u.HasUpper ? UpperBound(u) : double.PositiveInfinity)))
        {
            return 0;
        }

        return f;
    }
}
