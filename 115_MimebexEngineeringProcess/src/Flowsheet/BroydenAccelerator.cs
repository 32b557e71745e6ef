namespace Mimebex.Engineering.Process.Flowsheet;

/// <summary>
/// Broyden convergence for the tear streams.
/// </summary>
/// <remarks>
/// <para>
/// The residual is the difference between the stream the tear was assumed to be and the stream the unit operations have just
/// calculated. Broyden's "good" method maintains an approximation to the inverse Jacobian, updated after every accelerated pass,
/// and takes the next estimate as the previous one minus that inverse applied to the residual.
/// </para>
/// <para>
/// When the residual norm grows during an accelerated step the step is backtracked halfway towards the previous estimate; a second
/// consecutive increase resets the inverse to the identity; and once two resets have been needed the accelerator falls back to
/// Wegstein for the remainder of the solve.
/// </para>
/// </remarks>
public sealed class BroydenAccelerator : IConvergenceAccelerator
{
	/// <summary>
	/// A step norm or an update denominator smaller than this is treated as zero.
	/// </summary>
	private const double Epsilon = 1e-15;
	/// <summary>
	/// A single halving per rise; a further rise after it becomes a reset.
	/// </summary>
	private const int MaxBacktracks = 1;
	private const int ResetsBeforeWegstein = 2;

	private double[,]? _inverse;
	private double[]? _previousX;
	private double[]? _previousF;
	private double[]? _scale;
	private bool _accelerated;
	private bool _rescale;
	private int _backtracks;
	private int _resets;
	/// <summary>
	/// Infinity makes the first comparison after a start or reset never count as a rise.
	/// </summary>
	private double _previousNorm = double.PositiveInfinity;
	private WegsteinAccelerator? _fallback;

	/// <summary>A fresh accelerator with no secant information.</summary>
	public BroydenAccelerator()
	{
	}

	/// <inheritdoc />
	public string Name => "Broyden";

	/// <inheritdoc />
	public void Reset()
	{
		_inverse = null;
		_previousX = null;
		_previousF = null;
		_scale = null;
		_previousNorm = double.PositiveInfinity;
		_accelerated = false;
		_rescale = false;
		_backtracks = 0;
		_resets = 0;
		_fallback = null;
	}

	/// <inheritdoc />
	public double[] Next(double[] assumed, double[] calculated)
	{
		ArgumentNullException.ThrowIfNull(assumed);
		ArgumentNullException.ThrowIfNull(calculated);

		if (assumed.Length != calculated.Length)
		{
			throw new ArgumentException(
				"Broyden needs assumed and calculated vectors of the same length.",
				nameof(calculated));
		}

		// This overload works in unscaled units and never hands over to Wegstein, since only the
		// stream overload checks _fallback.
		return Step(assumed, calculated);
	}

	/// <inheritdoc />
	public IReadOnlyList<MaterialStream> Next(
		IReadOnlyList<MaterialStream> assumed,
		IReadOnlyList<MaterialStream> calculated,
		TearTolerances tolerances)
	{
		ArgumentNullException.ThrowIfNull(assumed);
		ArgumentNullException.ThrowIfNull(calculated);
		ArgumentNullException.ThrowIfNull(tolerances);

		TearVector.RequireSameShape(assumed, calculated);

		// Once Wegstein has taken over it keeps every later pass until Reset clears _fallback.
		if (_fallback is not null)
		{
			return _fallback.Next(assumed, calculated, tolerances);
		}

		var x = TearVector.Pack(assumed);
		var f = TearVector.Pack(calculated);

		// The variables and the residuals are carried scaled by their own tolerance. The scales are fixed on the first pass,
		// after a reset has asked for a rescale and whenever the vector's shape changes, which drops the secant and the
		// monotonicity reference rather than mixing scalings with them.
		if (_rescale || _scale is null || _scale.Length != x.Length)
		{
			_scale = TearVector.Scales(assumed, calculated, tolerances);
			_inverse = null;
			_previousX = null;
			_previousF = null;
			_previousNorm = double.PositiveInfinity;
			_accelerated = false;
			_rescale = false;
		}

		var xs = Divide(x, _scale);
		var fs = Divide(f, _scale);

		var next = Step(xs, fs);

		// Two resets mean the secant approximation is not recovering, so the rest of the solve is handed to Wegstein.
		if (_resets >= ResetsBeforeWegstein)
		{
			_fallback = new WegsteinAccelerator();
			return _fallback.Next(assumed, calculated, tolerances);
		}

		// A pending rescale drops the secant history now; the new scales are taken at the head of the next call.
		if (_rescale)
		{
			_previousX = null;
			_previousF = null;
			_previousNorm = double.PositiveInfinity;
			_accelerated = false;
		}

		return TearVector.Realize(calculated, Multiply(next, _scale));
	}

	private double[] Step(double[] assumed, double[] calculated)
	{
		var n = assumed.Length;

		if (_inverse is null || _inverse.GetLength(0) != n)
		{
			Identity(n, false);
		}

		var residual = new double[n];

		for (var i = 0; i < n; i++)
		{
			residual[i] = assumed[i] - calculated[i];
		}

		var norm = Norm(residual);

		double[] next;

		if (_previousX is null)
		{
			// Without a previous point there is no secant yet, so the first pass is a direct substitution.
			next = (double[])calculated.Clone();
			_accelerated = false;
		}
		else if (_accelerated && norm > _previousNorm * 1.00000001 && _backtracks < MaxBacktracks)
		{
			// The residual norm rose after an accelerated step: retreat part of the way to the previous accepted point.
			_backtracks++;

			next = new double[n];

			const double backtrackingFactor = 0.5;

			for (var i = 0; i < n; i++)
			{
				// Halfway between the last accepted point and this one: previous 10 and assumed 14
				// give 12.
				next[i] = _previousX[i] + backtrackingFactor * (assumed[i] - _previousX[i]);
			}

			// Returning early keeps the previous point, residual and norm as the reference the
			// next pass is compared with.
			return next;
		}
		else if (_accelerated && norm > _previousNorm * 1.00000001)
		{
			// A second consecutive increase: the inverse goes back to the identity, which makes this pass a direct
			// substitution, and a rescale is requested.
			_resets++;

			// Identity drops the history, and the lines after this branch then record this pass as
			// the new previous point.
			Identity(n, rescale: true);
			next = (double[])calculated.Clone();
		}
		else
		{
			// Quasi-Newton step with the inverse updated from the latest secant.
			var s = new double[n];
			var y = new double[n];

			for (var i = 0; i < n; i++)
			{
				s[i] = assumed[i] - _previousX[i];
				y[i] = residual[i] - _previousF![i];
			}

			// A zero step carries no secant information and would make the update divide by zero.
			if (Norm(s) > Epsilon)
			{
				Update(s, y);
			}

			var step = Multiply(_inverse!, residual);

			next = new double[n];

			for (var i = 0; i < n; i++)
			{
				next[i] = assumed[i] - step[i];
			}

			_accelerated = true;
		}

		// Any pass that is not a backtrack clears the count, so a later rise can be backtracked
		// again.
		_backtracks = 0;
		_previousX = (double[])assumed.Clone();
		_previousF = residual;
		_previousNorm = norm;

		return next;
	}

	private void Identity(int n, bool rescale)
	{
		_inverse = new double[n, n];

		for (var i = 0; i < n; i++)
		{
			_inverse[i, i] = 1.0;
		}

		_previousX = null;
		_previousF = null;
		_previousNorm = double.PositiveInfinity;
		_accelerated = false;
		_backtracks = 0;

		if (rescale)
		{
			_rescale = true;
		}
	}

	// The "good" Broyden update of the inverse Jacobian approximation:
	//
	//   invB' = invB + (s - invB y) (s^T invB) / (s^T invB y)
	//
	// where s is the step in the estimates and y is the corresponding change in the residuals. When the denominator
	// vanishes there is no usable secant information, so the update is skipped.
	private void Update(double[] s, double[] y)
	{
		var invBy = Multiply(_inverse!, y);

		var denominator = 0.0;

		for (var i = 0; i < s.Length; i++)
		{
			denominator += s[i] * invBy[i];
		}

		// A near-zero denominator would blow the update up, so the current inverse is kept.
		if (Math.Abs(denominator) < Epsilon)
		{
			return;
		}

		var n = s.Length;
		var sInvB = new double[n];

		for (var j = 0; j < n; j++)
		{
			var sum = 0.0;

			for (var i = 0; i < n; i++)
			{
				sum += s[i] * _inverse![i, j];
			}

			sInvB[j] = sum;
		}

		for (var i = 0; i < n; i++)
		{
			var diff = s[i] - invBy[i];

			for (var j = 0; j < n; j++)
			{
				_inverse![i, j] += diff * sInvB[j] / denominator;
			}
		}
	}

	private static double[] Multiply(double[,] matrix, double[] vector)
	{
		var n = vector.Length;
		var result = new double[n];

		for (var i = 0; i < n; i++)
		{
			var sum = 0.0;

			for (var j = 0; j < n; j++)
			{
				sum += matrix[i, j] * vector[j];
			}

			result[i] = sum;
		}

		return result;
	}

	private static double Norm(double[] vector)
	{
		var sum = 0.0;

		foreach (var value in vector)
		{
			sum += value * value;
		}

		return Math.Sqrt(sum);
	}

	// One scale per variable, so the dense step runs in tolerance-scaled units; the step is un-scaled before it is realised.
	private static double[] Divide(double[] value, double[] scale)
	{
		var result = new double[value.Length];

		for (var i = 0; i < result.Length; i++)
		{
			result[i] = value[i] / scale[i];
		}

		return result;
	}

	private static double[] Multiply(double[] value, double[] scale)
	{
		var result = new double[value.Length];

		for (var i = 0; i < result.Length; i++)
		{
			result[i] = value[i] * scale[i];
		}

		return result;
	}

}
