using System;
using System.Globalization;

namespace Mimebex.Engineering.Thermodynamics.Electrolyte;

/// <summary>
/// The Pitzer short-range model for sodium chloride in water: the osmotic coefficient from the
/// Debye-Hückel term, the second virial coefficient and the third virial coefficient.
/// </summary>
/// <remarks>
/// The parameters beta0, beta1 and C (twice the tabulated CNaCl, scaled by 1e-3) are
/// interpolated on a temperature table from 0 to 40 degrees Celsius. Out of range is a typed
/// refusal.
/// </remarks>
internal static class PitzerNaCl
{
    internal const double DecayParameter = 2.0;

    private static readonly double[] TableTemperaturesCelsius = [0.0, 10.0, 20.0, 25.0, 30.0, 40.0];

    private static readonly double[] TableBeta0 = [0.0493, 0.0619, 0.0714, 0.0754, 0.0788, 0.0846];

    private static readonly double[] TableBeta1 = [0.2462, 0.2612, 0.2723, 0.2770, 0.2814, 0.2893];

    private static readonly double[] TableCNaCl = [2.58, 1.68, 0.99, 0.70, 0.44, -0.02];

    /// <summary>
    /// Computes φ = 1 + DH + m·(β0 + β1·e^(−2√m)) + m²·C, with m the salt molality. Temperature is
    /// in kelvin and must lie within 273.15–313.15 K, or Parameters throws. A negative molality
    /// makes the square root NaN.
    /// </summary>
    internal static double OsmoticCoefficient(double temperature, double saltMolality, double ionicStrength)
    {
        double sqrtMolality = Math.Sqrt(saltMolality);
        var (beta0, beta1, c) = Parameters(temperature);
        return 1.0
            + DebyeHuckelBorn.OsmoticCoefficient(temperature, ionicStrength)
            + saltMolality * (beta0 + beta1 * Math.Exp(-DecayParameter * sqrtMolality))
            + saltMolality * saltMolality * c;
    }

    /// <summary>
    /// Piecewise-linear interpolation of the three NaCl parameters on the table's temperature
    /// grid, 0 through 40 degrees Celsius, with a typed refusal outside it.
    /// </summary>
    private static (double Beta0, double Beta1, double C) Parameters(double temperature)
    {
        // The grid is in Celsius, so the accepted range is 273.15 K to 313.15 K inclusive.
        double celsius = temperature - 273.15;
        if (celsius < TableTemperaturesCelsius[0] || celsius > TableTemperaturesCelsius[^1])
        {
            throw new UnsupportedSalinityRangeException(
                $"the temperature {temperature.ToString("G", CultureInfo.InvariantCulture)} K",
                $"a temperature on the Pitzer parameter table, " +
                $"{TableTemperaturesCelsius[0].ToString("G", CultureInfo.InvariantCulture)} to " +
                $"{TableTemperaturesCelsius[^1].ToString("G", CultureInfo.InvariantCulture)} degrees Celsius");
        }

        // Takes the first segment whose upper end reaches the temperature. At 22.5 °C that is the
        // 20–25 segment with weight 0.5, giving beta0 = 0.0734 and C = 2·0.845·1e-3 = 0.00169.
        for (int segment = 0; segment < TableTemperaturesCelsius.Length - 1; segment++)
        {
            if (celsius <= TableTemperaturesCelsius[segment + 1])
            {
                double width = TableTemperaturesCelsius[segment + 1] - TableTemperaturesCelsius[segment];
                // The zero-width guard keeps a repeated grid temperature from dividing by zero.
                double weight = width == 0 ? 0 : (celsius - TableTemperaturesCelsius[segment]) / width;
                return (
                    TableBeta0[segment] + weight * (TableBeta0[segment + 1] - TableBeta0[segment]),
                    TableBeta1[segment] + weight * (TableBeta1[segment + 1] - TableBeta1[segment]),
                    2.0 * (TableCNaCl[segment] + weight * (TableCNaCl[segment + 1] - TableCNaCl[segment])) * 1.0e-3);
            }
        }
        return (TableBeta0[^1], TableBeta1[^1], 2.0 * TableCNaCl[^1] * 1.0e-3);
    }
}
