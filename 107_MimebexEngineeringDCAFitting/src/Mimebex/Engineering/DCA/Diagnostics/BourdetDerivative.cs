namespace Mimebex.Engineering.DCA.Diagnostics;

/// <summary>
/// Bourdet (1989) smoothed derivative at one sample point. The neighbours are the nearest samples
/// at least L natural-log cycles of x away on each side (adjacent samples when L = 0, the end
/// samples when none is that far), and the two one-sided slopes are averaged with the other
/// side's spacing as weight:
/// dy/dX = (mL·ΔXR + mR·ΔXL)/(ΔXL + ΔXR). At the first and last sample only one side exists.
/// </summary>
public static class BourdetDerivative
{
    /// <summary>
    /// dy/dx at the sample <paramref name="xPoint"/>, on the abscissa as given.
    /// </summary>
    public static double Calculate(IReadOnlyList<double> x, IReadOnlyList<double> y, double xPoint, double smoothing)
        => Derivative(x, y, xPoint, smoothing, logAbscissa: false);

    /// <summary>
    /// dy/d(ln x) at the sample <paramref name="xPoint"/>, the derivative of semilog analysis.
    /// </summary>
    public static double CalculateSemiLog(IReadOnlyList<double> x, IReadOnlyList<double> y, double xPoint, double smoothing)
        => Derivative(x, y, xPoint, smoothing, logAbscissa: true);

    private static double Derivative(IReadOnlyList<double> x, IReadOnlyList<double> y, double xPoint, double smoothing, bool logAbscissa)
    {
        if (x.Count != y.Count)
            throw new ArgumentException($"x.Count ({x.Count}) must equal y.Count ({y.Count}).", nameof(y));
        if (x.Count < 2)
            throw new ArgumentException("At least 2 data points are required.", nameof(x));
        // ln x is needed to measure the window and, for the semilog form, as the abscissa.
        if ((smoothing > 0 || logAbscissa) && x.Any(v => !(v > 0)))
            throw new ArgumentOutOfRangeException(nameof(x), "x values must be positive for a log-cycle window.");

        int i = -1;
        for (int k = 0; k < x.Count; k++)
        {
            if (x[k] == xPoint) { i = k; break; }
        }
        if (i < 0)
            throw new ArgumentOutOfRangeException(nameof(xPoint), xPoint, "The point must be one of the sample points.");

        double X(int k) => logAbscissa ? Math.Log(x[k]) : x[k];
        double Separation(int a, int b) => smoothing > 0 ? Math.Abs(Math.Log(x[b]) - Math.Log(x[a])) : double.PositiveInfinity;

        int left = -1;
        if (i > 0)
        {
            left = 0;
            for (int k = i - 1; k >= 0; k--)
            {
                if (Separation(k, i) >= smoothing) { left = k; break; }
            }
        }

        int right = -1;
        if (i < x.Count - 1)
        {
            right = x.Count - 1;
            for (int k = i + 1; k < x.Count; k++)
            {
                if (Separation(i, k) >= smoothing) { right = k; break; }
            }
        }

        if (left < 0)
            return (y[right] - y[i]) / (X(right) - X(i));
        if (right < 0)
            return (y[i] - y[left]) / (X(i) - X(left));

        double dLeft = X(i) - X(left);
        double dRight = X(right) - X(i);
        double mLeft = (y[i] - y[left]) / dLeft;
        double mRight = (y[right] - y[i]) / dRight;
        // Example: on y = x² at x = 2 with neighbours 1 and 4, the slopes 3 and 6 weighted by the
        // opposite spacings 2 and 1 give (3·2 + 6·1)/3 = 4, the exact derivative.
        return (mLeft * dRight + mRight * dLeft) / (dLeft + dRight);
    }
}
