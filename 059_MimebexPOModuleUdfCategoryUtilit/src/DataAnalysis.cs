using System;
using System.Linq;
using Mimebex.Excel.Functions.Core;
using Mimebex.XllExpress.Aspects;

namespace Mimebex.PO.Module.Udf.Category.Utilities;

/// <summary>
/// A derivative of data samples, with optional smoothing.
/// </summary>
public class DataAnalysis {
    private readonly double[] _x;
    private readonly double[] _y;

    /// <summary>
    /// The arrays are kept by reference. Differentiate scans outward by index and so relies on x
    /// increasing, which this constructor does not check.
    /// </summary>
    public DataAnalysis(double[] x, double[] sy) {
        if (x.Length != sy.Length) {
            throw new ArgumentException("Ammount of of x and sy should be the same");
        }
        if (x.Length < 2) {
            throw new ArgumentException("At least two sample points are required.");
        }
        _x = x;
        _y = sy;
    }

    /// <summary>
    /// The derivative at the sample point 'index', using on each side the nearest sample at
    /// least 'l' away. Where only one side has such a sample, the difference is one-sided.
    /// </summary>
    public double Differentiate(int index, double l) {
        // index must be a valid position in x.
        double x = _x[index];

        int left = -1, right = -1;
        for (int i = index - 1; i >= 0; i--) {
            if (IsAtLeast(x - _x[i], l, x, _x[i])) { left = i; break; }
        }
        for (int i = index + 1; i < _x.Length; i++) {
            if (IsAtLeast(_x[i] - x, l, x, _x[i])) { right = i; break; }
        }
        if (left < 0 && right < 0) {
            throw new ArgumentException($"l ({ValidationHelper.Format(l)}) leaves no sample on either side of t ({ValidationHelper.Format(x)}): " +
                $"every other x value is closer than l. Use a smaller l.");
        }

        // One-sided: a plain difference quotient to the one usable neighbour.
        if (left < 0) return (_y[right] - _y[index]) / (_x[right] - x);
        if (right < 0) return (_y[index] - _y[left]) / (x - _x[left]);

        // Each side's slope is weighted by the distance to the other side.
        double a = x - _x[left];
        double b = _x[right] - x;
        double slope1 = _y[index] - _y[left];
        double slope2 = _y[right] - _y[index];

        // With a=1, b=2 and side slopes 3 and 6, this gives (3*2 + 6*1)/3 = 4. The nearer side
        // weighs more.
        return (slope1 / a * b + slope2 / b * a) / (a + b);
    }

    // Whether 'distance' is at least 'l', allowing for rounding relative to the x values' magnitudes.
    private static bool IsAtLeast(double distance, double l, double t, double x)
        => distance >= l - 1e-12 * Math.Max(Math.Abs(t), Math.Abs(x));

}
