/*
 * Fits a least-squares straight line through paired samples and defines the result types for the
 * gas linear-flow analysis. OrdinaryLeastSquares rejects mismatched lengths, fewer than two
 * points, x values that are all equal (or whose sums overflow), and slopes that are not positive.
 * It returns the slope and intercept only when all checks pass. The gas result classes compute
 * nothing: each one stores the values given to its internal constructor.
 */
namespace Mimebex.Engineering.RTA;

internal readonly record struct StraightLineFit(double Slope, double Intercept)
{
	/// <summary>
	/// Closed-form least squares built from four running sums in one pass: Σx, Σy, Σx² and Σxy.
	/// </summary>
	internal static StraightLineFit OrdinaryLeastSquares(
		IReadOnlyList<double> x,
		IReadOnlyList<double> y)
	{
		ArgumentNullException.ThrowIfNull(x);
		ArgumentNullException.ThrowIfNull(y);
		if (x.Count != y.Count)
		{
			throw new ArgumentException("Cartesian x and y must have the same length.");
		}

		if (x.Count < 2)
		{
			throw new ArgumentException(
				"Straight-line flowing material balance needs at least two samples.");
		}

		// Holding the count as a double keeps n·Σx² and n·Σxy in floating-point arithmetic.
		double n = x.Count;
		double sumX = 0.0;
		double sumY = 0.0;
		double sumXx = 0.0;
		double sumXy = 0.0;
		for (int i = 0; i < x.Count; ++i)
		{
			sumX += x[i];
			sumY += y[i];
			sumXx += x[i] * x[i];
			sumXy += x[i] * y[i];
		}

		// This is n·Σx² − (Σx)². It is zero when every x is equal: for x = {1,1,1} it gives 3·3 −
		// 9 = 0, which throws. It becomes non-finite when the sums overflow.
		double denominator = n * sumXx - sumX * sumX;
		if (!double.IsFinite(denominator) || Math.Abs(denominator) < 1E-30)
		{
			throw new ArgumentException(
				"Material-balance times are degenerate; the flowing material-balance "
				+ "straight line is undefined.");
		}

		// Worked example with x = {1,2,3} and y = {2,4,6}. The sums are 6, 12, 14 and 28, so the
		// denominator is 3·14 − 36 = 6. The slope is (84 − 72)/6 = 2 and the intercept is (12 −
		// 2·6)/3 = 0.
		double slope = (n * sumXy - sumX * sumY) / denominator;
		double intercept = (sumY - slope * sumX) / n;
		// A NaN, zero or negative slope is rejected after it is computed, so the intercept is
		// never returned on its own.
		if (!double.IsFinite(slope) || slope <= 0.0)
		{
			throw new ArgumentException(
				"Flowing material-balance slope must be positive in boundary-dominated depletion.");
		}

		return new StraightLineFit(slope, intercept);
	}
}

/// <summary>Straight-line result of the gas linear-flow analysis.</summary>
public sealed class GasLinearFlowFit
{
	public double Slope { get; }
	public double Intercept { get; }
	public double FractureHalfLengthSqrtPermeability { get; }
	public IReadOnlyList<GasLinearFlowPoint> Points { get; }

	/// <summary>
	/// The constructor is internal, so only this assembly can create a fit. Callers outside it only
	/// read the fit.
	/// </summary>
	internal GasLinearFlowFit(
		double slope,
		double intercept,
		double fractureHalfLengthSqrtPermeability,
		IReadOnlyList<GasLinearFlowPoint> points)
	{
		Slope = slope;
		Intercept = intercept;
		FractureHalfLengthSqrtPermeability = fractureHalfLengthSqrtPermeability;
		Points = points;
	}
}

/// <summary>One gas specialized-plot point: elapsed and superposition pseudotime in days, √t<sub>LS</sub>,
/// the inverse normalized pseudopressure and the normalized rate.</summary>
public readonly record struct GasLinearFlowPoint(
	double TimeDays,
	double LinearSuperpositionTimeDays,
	double SqrtLinearSuperpositionTime,
	double InverseNormalizedPressure,
	double NormalizedRate);

/// <summary>Gas SRV / permeability / xf / ye panel, the gas counterpart of <see cref="OilLinearFlowSrv"/>.</summary>
public sealed class GasLinearFlowSrv
{
	public GasLinearFlowFit LinearPortion { get; }
	public double EndOfLinearFlowDays { get; }
	public Mimebex.Engineering.Core.Measures.Length DistanceOfInvestigation { get; }
	public Mimebex.Engineering.Core.Measures.Length FractureHalfLength { get; }
	public double Permeability { get; }
	public double StimulatedReservoirVolume { get; }
	public double WaterSaturation { get; }
	public bool DepartureObserved { get; }
	public int OnLineCount { get; }

	/// <summary>
	/// The constructor stores its arguments unchanged and performs no validation.
	/// </summary>
	internal GasLinearFlowSrv(
		GasLinearFlowFit linearPortion,
		double endOfLinearFlowDays,
		Mimebex.Engineering.Core.Measures.Length distanceOfInvestigation,
		Mimebex.Engineering.Core.Measures.Length fractureHalfLength,
		double permeability,
		double stimulatedReservoirVolume, double waterSaturation,
		bool departureObserved, int onLineCount)
	{
		LinearPortion = linearPortion;
		EndOfLinearFlowDays = endOfLinearFlowDays;
		DistanceOfInvestigation = distanceOfInvestigation;
		FractureHalfLength = fractureHalfLength;
		Permeability = permeability;
		StimulatedReservoirVolume = stimulatedReservoirVolume;
		WaterSaturation = waterSaturation;
		DepartureObserved = departureObserved;
		OnLineCount = onLineCount;
	}
}
