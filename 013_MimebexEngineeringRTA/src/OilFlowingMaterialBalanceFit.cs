namespace Mimebex.Engineering.RTA;

/// <summary>
/// Straight-line result of the oil flowing material balance with its points.
/// </summary>
public sealed class OilFlowingMaterialBalanceFit
{
	public double Slope { get; }
	public double Intercept { get; }
	public double ContactedOoipStb { get; }
	public IReadOnlyList<OilFlowingMaterialBalancePoint> Points { get; }

	/// <summary>
	/// Internal, so fits are built only inside this assembly. The values and the points list are
	/// stored exactly as given, with no checks here.
	/// </summary>
	internal OilFlowingMaterialBalanceFit(
		double slope,
		double intercept,
		double contactedOoipStb,
		IReadOnlyList<OilFlowingMaterialBalancePoint> points)
	{
		Slope = slope;
		Intercept = intercept;
		ContactedOoipStb = contactedOoipStb;
		Points = points;
	}
}

/// <summary>Normalized oil flowing material-balance coordinates.</summary>
public readonly record struct OilFlowingMaterialBalancePoint(
	double MaterialBalanceTimeDays,
	double InverseNormalizedPressure,
	double NormalizedRate,
	double CumulativeStb);
