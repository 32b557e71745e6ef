/*
 * Evaluates a surface sampled on a rectangular grid by bilinear interpolation. Create validates
 * the grid and keeps its own copies of the arrays, so later edits to the caller's arrays do not
 * change results. Interpolate clamps the query into the grid, finds the enclosing cell on each
 * axis with FindInterval's binary search, and blends that cell's four corner values.
 */
using System;

namespace Mimebex.Numerics.Interpolation;

/// <summary>
/// Bilinear interpolation over a rectangular grid.
/// </summary>
public sealed class BilinearInterpolation
{
    private readonly double[] _x;
    private readonly double[] _y;
    private readonly double[,] _z;

    public double XMin => _x[0];

    public double XMax => _x[^1];

    public double YMin => _y[0];

    public double YMax => _y[^1];

    public int XCount => _x.Length;

    public int YCount => _y.Length;

    private BilinearInterpolation(double[] x, double[] y, double[,] z)
    {
        _x = x;
        _y = y;
        _z = z;
    }

    /// <summary>
    /// Creates a new bilinear interpolator.
    /// </summary>
    /// <param name="x">X coordinates sorted ascending.</param>
    /// <param name="y">Y coordinates sorted ascending.</param>
    /// <param name="z">Value grid, z[i,j] corresponds to x[i] and y[j].</param>
    /// <exception cref="ArgumentException">If arrays are invalid or have incompatible sizes.</exception>
    public static BilinearInterpolation Create(double[] x, double[] y, double[,] z)
    {
        if (x.Length < 2)
            throw new ArgumentException("At least 2 x-coordinates required.", nameof(x));
        if (y.Length < 2)
            throw new ArgumentException("At least 2 y-coordinates required.", nameof(y));
        if (z.GetLength(0) != x.Length || z.GetLength(1) != y.Length)
            throw new ArgumentException($"Grid dimensions mismatch: z is {z.GetLength(0)}x{z.GetLength(1)}, expected {x.Length}x{y.Length}.");

        // Strict ordering rejects duplicates, which keeps every cell width positive for the
        // divisions in Interpolate.
        for (int i = 1; i < x.Length; i++)
        {
            if (x[i] <= x[i - 1])
                throw new ArgumentException("x must be sorted ascending with unique values.", nameof(x));
        }

        for (int i = 1; i < y.Length; i++)
        {
            if (y[i] <= y[i - 1])
                throw new ArgumentException("y must be sorted ascending with unique values.", nameof(y));
        }

        return new BilinearInterpolation(
            (double[])x.Clone(),
            (double[])y.Clone(),
            (double[,])z.Clone());
    }

    /// <summary>
    /// Performs bilinear interpolation at the given point.
    /// </summary>
    /// <param name="x">X coordinate.</param>
    /// <param name="y">Y coordinate.</param>
    /// <returns>Interpolated value.</returns>
    public double Interpolate(double x, double y)
    {
        // Outside the grid the query is moved onto the grid's edge, so nothing is extrapolated.
        double xClamped = Math.Clamp(x, _x[0], _x[^1]);
        double yClamped = Math.Clamp(y, _y[0], _y[^1]);

        int i = FindInterval(_x, xClamped);
        int j = FindInterval(_y, yClamped);

        if (i >= _x.Length - 1) i = _x.Length - 2;
        if (j >= _y.Length - 1) j = _y.Length - 2;

        double x0 = _x[i];
        double x1 = _x[i + 1];
        double y0 = _y[j];
        double y1 = _y[j + 1];

        double tx = (xClamped - x0) / (x1 - x0);
        double ty = (yClamped - y0) / (y1 - y0);

        double z00 = _z[i, j];
        double z10 = _z[i + 1, j];
        double z01 = _z[i, j + 1];
        double z11 = _z[i + 1, j + 1];

        // Each corner is weighted by the area of the sub-rectangle opposite it. Example: corners
        // z00 = 0, z10 = 4, z01 = 2, z11 = 6 at tx = ty = 0.5 give 0.25 × (0 + 4 + 2 + 6) = 3.
        return z00 * (1 - tx) * (1 - ty) +
               z10 * tx * (1 - ty) +
               z01 * (1 - tx) * ty +
               z11 * tx * ty;
    }

    /// <summary>
    /// Returns the largest index low with arr[low] &lt;= value, given arr[0] &lt;= value; high
    /// starts at the last index and stays above low, so low is at most Length - 2 and low + 1 is
    /// always valid. For {0, 1, 2} and value 2 it returns 1.
    /// </summary>
    private static int FindInterval(double[] arr, double value)
    {
        int low = 0;
        int high = arr.Length - 1;

        while (high - low > 1)
        {
            int mid = (low + high) / 2;
            if (arr[mid] <= value)
                low = mid;
            else
                high = mid;
        }

        return low;
    }
}
