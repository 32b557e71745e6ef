namespace Mimebex.Numerics.Interpolation;

using System.Collections.Generic;
using System.Linq;
using Mimebex.Numerics;

using MathNetCubicSpline = MathNet.Numerics.Interpolation.CubicSpline;

/// <summary>
/// Akima spline interpolation using MathNet.Numerics <see cref="MathNetCubicSpline.InterpolateAkima"/>.
/// </summary>
/// <remarks>
/// <para>
/// Akima splines produce smooth curves through data points without overshooting
/// between them. They require at least 5 data points.
/// </para>
/// </remarks>
public sealed class AkimaSpline : IInterpolation
{
	/// <summary>
	/// Every call forwards to MathNet, so argument checks and behaviour outside the data range are
	/// MathNet's. This wrapper adds none.
	/// </summary>
	private readonly MathNetCubicSpline _inner;

	/// <summary>
	/// The only constructor is private, so an instance always wraps a spline built by Create.
	/// </summary>
	private AkimaSpline(MathNetCubicSpline inner) => _inner = inner;

	/// <summary>
	/// Builds an Akima spline from the given data points.
	/// </summary>
	/// <param name="x">Data points' independent variable values.</param>
	/// <param name="y">Data points' dependent variable values.</param>
	/// <returns>Configured spline interpolator.</returns>
	public static AkimaSpline Create(IEnumerable<double> x, IEnumerable<double> y)
		=> new(MathNetCubicSpline.InterpolateAkima(x, y));

	/// <inheritdoc />
	public double Interpolate(double t) => _inner.Interpolate(t);

	/// <inheritdoc />
	public double Differentiate(double t) => _inner.Differentiate(t);

	/// <inheritdoc />
	public double Integrate(double t) => _inner.Integrate(t);
}
