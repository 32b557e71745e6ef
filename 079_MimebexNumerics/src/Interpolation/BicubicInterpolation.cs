namespace Mimebex.Numerics.Interpolation;

using System;
using Mimebex.Numerics;

/// <summary>
/// Bicubic Hermite interpolation on a 2D grid.
/// Uses cubic Hermite slopes in Bernstein form for smooth interpolation.
/// </summary>
/// <remarks>
/// <para>
/// Z uses [X, Y] index order (X independent variable first).
/// </para>
/// <para>
/// Slopes are central differences inside the grid and one-sided differences at its
/// edges. Interpolation outside the grid bounds is clamped to the grid boundary.
/// </para>
/// <para>
/// Grid data must satisfy: <c>x.Length ≥ 4</c>, <c>y.Length ≥ 4</c>, and
/// <c>z.GetLength(0) == x.Length</c>, <c>z.GetLength(1) == y.Length</c>.
/// x and y must be strictly ascending.
/// </para>
/// </remarks>
public sealed class BicubicInterpolation
{
	private readonly double[] _x;
	private readonly double[] _y;
	private readonly double[,,,] _coef; // [nx-1, ny-1, kx, ky] cubic coefficients

	/// <summary>Minimum X value in the grid.</summary>
	public double XMin => _x[0];

	/// <summary>Maximum X value in the grid.</summary>
	public double XMax => _x[^1];

	/// <summary>Minimum Y value in the grid.</summary>
	public double YMin => _y[0];

	/// <summary>Maximum Y value in the grid.</summary>
	public double YMax => _y[^1];

	/// <summary>Number of X grid points.</summary>
	public int XCount => _x.Length;

	/// <summary>Number of Y grid points.</summary>
	public int YCount => _y.Length;

	private BicubicInterpolation(double[] x, double[] y, double[,,,] coef)
	{
		_x = x;
		_y = y;
		_coef = coef;
	}

	/// <summary>
	/// Creates a new bicubic interpolator from a 2D grid.
	/// </summary>
	/// <param name="x">Sorted ascending X coordinates. Must contain at least 4 values.</param>
	/// <param name="y">Sorted ascending Y coordinates. Must contain at least 4 values.</param>
	/// <param name="z">Grid values. <c>z.GetLength(0)</c> must equal <c>x.Length</c>;
	/// <c>z.GetLength(1)</c> must equal <c>y.Length</c>.</param>
	/// <returns>A configured bicubic interpolator.</returns>
	/// <exception cref="ArgumentException">Dimension or alignment mismatch.</exception>
	public static BicubicInterpolation Create(double[] x, double[] y, double[,] z)
	{
		// Four points per axis are the minimum accepted.
		if (x.Length < 4) throw new ArgumentException("Bicubic requires at least 4 x-coordinates.", nameof(x));
		if (y.Length < 4) throw new ArgumentException("Bicubic requires at least 4 y-coordinates.", nameof(y));
		if (z.GetLength(0) != x.Length || z.GetLength(1) != y.Length)
			throw new ArgumentException($"Grid dimensions mismatch: z is {z.GetLength(0)}x{z.GetLength(1)}, expected {x.Length}x{y.Length}.");

		// Values must be strictly ascending. An equal pair would give a cell width of zero, which
		// divides by zero in the slopes and in Interpolate.
		for (int i = 1; i < x.Length; i++)
			if (x[i] <= x[i - 1]) throw new ArgumentException("x must be sorted ascending with unique values.", nameof(x));
		for (int i = 1; i < y.Length; i++)
			if (y[i] <= y[i - 1]) throw new ArgumentException("y must be sorted ascending with unique values.", nameof(y));

		var coef = BuildCoefficients(x, y, z);
		// x and y are cloned so later edits by the caller cannot shift the knots under the stored
		// coefficients. z is read only here.
		return new BicubicInterpolation((double[])x.Clone(), (double[])y.Clone(), coef);
	}

	/// <summary>
	/// Interpolates a value at the given (x, y) location.
	/// Outside the grid, the coordinate is clamped to the boundary.
	/// </summary>
	/// <param name="x">Independent coordinate (X-axis).</param>
	/// <param name="y">Independent coordinate (Y-axis).</param>
	/// <returns>Interpolated dependent variable value.</returns>
	public double Interpolate(double x, double y)
	{
		// Outside the grid the surface is extended flat, so a query beyond an edge returns the
		// value on that edge.
		double xc = Math.Clamp(x, _x[0], _x[^1]);
		double yc = Math.Clamp(y, _y[0], _y[^1]);

		int ix = FindInterval(_x, xc);
		int iy = FindInterval(_y, yc);

		if (ix >= _x.Length - 1) ix = _x.Length - 2;
		if (iy >= _y.Length - 1) iy = _y.Length - 2;

		// Local coordinate in [0, 1]; for example, cell [1, 3] with xc = 1.5 gives tx = 0.25.
		double tx = (xc - _x[ix]) / (_x[ix + 1] - _x[ix]);
		double ty = (yc - _y[iy]) / (_y[iy + 1] - _y[iy]);

		double result = 0.0;
		// Tensor product of the two cubic Bernstein bases over the cell's 4×4 coefficients.
		for (int kx = 0; kx < 4; kx++)
		{
			double wx = Bernstein(tx, kx);
			for (int ky = 0; ky < 4; ky++)
			{
				double wy = Bernstein(ty, ky);
				result += wx * wy * _coef[ix, iy, kx, ky];
			}
		}
		return result;
	}

	/// <summary>Cubic Bernstein basis polynomial for degree 3.</summary>
	private static double Bernstein(double t, int k) => k switch
	{
		0 => (1 - t) * (1 - t) * (1 - t),
		1 => 3 * t * (1 - t) * (1 - t),
		2 => 3 * t * t * (1 - t),
		_ => t * t * t,
	};

	/// <summary>
	/// Builds Hermite Bernstein-form coefficients per grid cell from z values and difference slopes.
	/// Coefficients satisfy exact interpolation at all four corners (corner Bernstein coeffs = corner z).
	/// Interior coefficients derived from the grid's slopes via Hermite cubic relations.
	/// </summary>
	private static double[,,,] BuildCoefficients(double[] x, double[] y, double[,] z)
	{
		int nx = x.Length;
		int ny = y.Length;
		var coef = new double[nx - 1, ny - 1, 4, 4];

		// Exact z values at corners
		for (int i = 0; i < nx - 1; i++)
		{
			for (int j = 0; j < ny - 1; j++)
			{
				// Bernstein corner coefficients equal the surface value there, so the grid values
				// are reproduced exactly.
				coef[i, j, 0, 0] = z[i, j];                              // f00 = f(x_i, y_j)
				coef[i, j, 3, 0] = z[i + 1, j];                          // f10 = f(x_{i+1}, y_j)
				coef[i, j, 0, 3] = z[i, j + 1];                          // f01 = f(x_i, y_{j+1})
				coef[i, j, 3, 3] = z[i + 1, j + 1];                      // f11 = f(x_{i+1}, y_{j+1})
			}
		}

		// Gradient estimates (central differences / one-sided at boundaries)
		var getX = new double[nx, ny];
		var getY = new double[nx, ny];
		for (int i = 0; i < nx; i++)
		{
			for (int j = 0; j < ny; j++)
			{
				// Slopes along x and y at every grid point, with uneven spacing allowed. For
				// example, x = 0, 1, 3 with z = 0, 1, 5 gives a central slope of 5/3 at the middle
				// point. Neighbouring cells share these slopes, so they agree where the cells
				// meet.
				getX[i, j] = EstimateDerivative(i, nx, ii => (z[ii + 1, j] - z[ii - 1, j]) / (x[ii + 1] - x[ii - 1]), ii => (z[ii + 1, j] - z[ii, j]) / (x[ii + 1] - x[ii]));
				getY[i, j] = EstimateDerivative(j, ny, jj => (z[i, jj + 1] - z[i, jj - 1]) / (y[jj + 1] - y[jj - 1]), jj => (z[i, jj + 1] - z[i, jj]) / (y[jj + 1] - y[jj]));
			}
		}

		// Hermite form via Bernstein: derivative-based interior coefficients
		// At boundary edges: f(t) at t=0 and t=1 match corner z values
		// f'(0) = 3 * (b1 - b0) / width, f'(1) = 3 * (b3 - b2) / width
		for (int i = 0; i < nx - 1; i++)
		{
			// The Bernstein end slope is 3(b1 − b0)/w, so b1 = b0 + (w/3)·slope. For example, w =
			// 3 and slope 2 put b1 two above b0.
			double hx = (x[i + 1] - x[i]) / 3.0;          // each Bernstein third of cell width
			for (int j = 0; j < ny - 1; j++)
			{
				double hy = (y[j + 1] - y[j]) / 3.0;

				coef[i, j, 1, 0] = coef[i, j, 0, 0] + hx * getX[i, j];           // b10 from left derivative
				coef[i, j, 2, 0] = coef[i, j, 3, 0] - hx * getX[i + 1, j];       // b20 from right derivative
				// This is the top edge of the cell, so the slopes come from row j + 1.
				coef[i, j, 1, 3] = coef[i, j, 0, 3] + hx * getX[i, j + 1];       // b13 from left derivative
				coef[i, j, 2, 3] = coef[i, j, 3, 3] - hx * getX[i + 1, j + 1];   // b23 from right derivative

				coef[i, j, 0, 1] = coef[i, j, 0, 0] + hy * getY[i, j];           // b01 from bottom derivative
				coef[i, j, 0, 2] = coef[i, j, 0, 3] - hy * getY[i, j + 1];       // b02 from top derivative
				coef[i, j, 3, 1] = coef[i, j, 3, 0] + hy * getY[i + 1, j];       // b31 from bottom derivative
				coef[i, j, 3, 2] = coef[i, j, 3, 3] - hy * getY[i + 1, j + 1];   // b32 from top derivative

				// Cross-terms: zero-twist combination of the edge coefficients
				coef[i, j, 1, 1] = coef[i, j, 1, 0] + coef[i, j, 0, 1] - coef[i, j, 0, 0];
				coef[i, j, 2, 1] = coef[i, j, 2, 0] + coef[i, j, 3, 1] - coef[i, j, 3, 0];
				coef[i, j, 1, 2] = coef[i, j, 1, 3] + coef[i, j, 0, 2] - coef[i, j, 0, 3];
				coef[i, j, 2, 2] = coef[i, j, 2, 3] + coef[i, j, 3, 2] - coef[i, j, 3, 3];
			}
		}

		return coef;
	}

	/// <summary>
	/// Estimates a gradient at a grid index.
	/// Uses central difference when interior, one-sided forward/backward at edges.
	/// </summary>
	private static double EstimateDerivative(int idx, int n, Func<int, double> central, Func<int, double> forward)
	{
		if (n < 2) return 0.0;
		if (idx == 0) return forward(0);
		// At the last index, forward(n − 2) is the backward difference over the final interval.
		if (idx == n - 1) return forward(n - 2);
		return central(idx);
	}

	/// <summary>
	/// Binary search to find the left interval index for a value within a sorted grid.
	/// </summary>
	private static int FindInterval(double[] arr, double value)
	{
		// Returns the largest lo with arr[lo] ≤ value, within 0..n − 2. Callers clamp first, so
		// value ≥ arr[0], and a value equal to the last knot falls in the last cell with t = 1.
		int lo = 0, hi = arr.Length - 1;
		while (hi - lo > 1)
		{
			int mid = (lo + hi) / 2;
			if (arr[mid] <= value) lo = mid;
			else hi = mid;
		}
		return lo;
	}
}
