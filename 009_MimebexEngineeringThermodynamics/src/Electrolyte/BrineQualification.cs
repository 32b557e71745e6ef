using System.Globalization;

namespace Mimebex.Engineering.Thermodynamics.Electrolyte;

/// <summary>
/// The qualified range of the NaCl brine correlations: <b>NaCl at 273.15 to 313.15 K, 1 to 150 bar
/// and 0 to 3 mol/kg</b>.
/// </summary>
public static class BrineQualification
{
	/// <summary>
	/// The bounds are inclusive; RangeText and Require both read these constants.
	/// </summary>
	public const double MinimumMolality = 0d;
	public const double MaximumMolality = 3d;
	public const double MinimumTemperature = 273.15;
	public const double MaximumTemperature = 313.15;
	public const double MinimumPressure = 1d;
	public const double MaximumPressure = 150d;

	/// <summary>The range as text, for error messages.</summary>
	public static string RangeText { get; } =
		$"NaCl at {MinimumMolality.ToString("G", CultureInfo.InvariantCulture)} to {MaximumMolality.ToString("G", CultureInfo.InvariantCulture)} mol/kg, {MinimumTemperature.ToString("G", CultureInfo.InvariantCulture)} to {MaximumTemperature.ToString("G", CultureInfo.InvariantCulture)} K, {MinimumPressure.ToString("G", CultureInfo.InvariantCulture)} to {MaximumPressure.ToString("G", CultureInfo.InvariantCulture)} bar";

	/// <summary>Confirms a temperature, a pressure and a salt molality are inside the qualified range.</summary>
	/// <remarks>Throws <see cref="UnsupportedSalinityRangeException"/> for a value outside the range.</remarks>
	public static void Require(double temperature, double pressure, double molality)
	{
		// NaN is tested explicitly because every comparison with it is false. Checks run
		// temperature, then pressure, then molality, and only the first failure is reported,
		// formatted in invariant culture.
		if (double.IsNaN(temperature) || temperature < MinimumTemperature || temperature > MaximumTemperature)
		{
			throw new UnsupportedSalinityRangeException(
				"the temperature " + temperature.ToString("G", CultureInfo.InvariantCulture) + " K", RangeText);
		}
		if (double.IsNaN(pressure) || pressure < MinimumPressure || pressure > MaximumPressure)
		{
			throw new UnsupportedSalinityRangeException(
				"the pressure " + pressure.ToString("G", CultureInfo.InvariantCulture) + " bar", RangeText);
		}
		if (double.IsNaN(molality) || molality < MinimumMolality || molality > MaximumMolality)
		{
			throw new UnsupportedSalinityRangeException(
				"the molality " + molality.ToString("G", CultureInfo.InvariantCulture) + " mol/kg", RangeText);
		}
	}
}
