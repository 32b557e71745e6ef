/*
 * Saturated water and steam properties between 90 and 300 °C. Temperature(P) inverts a
 * vapour-pressure equation in powers of 1 − T/Tc by Newton iteration with a numerical derivative.
 * Liquid enthalpy and latent heat come from polynomial fits evaluated by Horner, and latent heat
 * also carries a (1 − T/Tc)^0.38 factor so that it vanishes at the critical point. Vapour enthalpy
 * and quality are built from those two.
 */
using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.Core.Validation;
using Mimebex.Numerics;
using Mimebex.Numerics.RootFinding;

namespace Mimebex.Engineering.EoR.Steam;

/// <summary>
/// Saturated-water/steam property functions used by steam oil-recovery screening.
/// </summary>
/// <remarks>
/// Public inputs and outputs are typed <see cref="Pressure" />, <see cref="Temperature" />, and
/// kilojoule-per-kilogram values.
/// </remarks>
public static class SaturatedSteam
{
    public static Temperature Temperature(Pressure pressure)
    {
        Mimebex.Engineering.Core.Validation.PressureBounds.Any.Validate(pressure, "pressure");
        double pMPa = pressure.Pa / 1_000_000;
        // This pressure window roughly matches the 90–300 °C temperature window used by the
        // enthalpy fits.
        if (pMPa < 0.07 || pMPa > 8.6)
            throw new ArgumentOutOfRangeException(nameof(pressure), pMPa, "Saturated-steam T(P) window is 0.07–8.6 MPa (about 90–300 °C). Got: " + pMPa + " MPa");
        // Newton iteration starts at 450 K and is bounded to 363.15–573.15 K, which is 90–300 °C.
        // The derivative is a central difference with a 1e-3 K step.
        SolverResult root = Solver.FindRootNewton(tK => SaturationPressureMPa(tK) - pMPa, tK => { double h = 1e-3; return (SaturationPressureMPa(tK + h) - SaturationPressureMPa(tK - h)) / (2 * h); }, 450, 363.15, 573.15, SolverOptions.HighPrecision);
        if (!root.Converged) throw new ConvergenceException($"Saturated-steam T(P) did not converge at P={pMPa} MPa.");
        Temperature t = Mimebex.Engineering.Core.Measures.Temperature.FromDegK(root.Value);
        Mimebex.Engineering.Core.Validation.TemperatureBounds.Any.Validate(t, "t");
        return t;
    }

    public static double LiquidEnthalpyKjPerKg(Temperature temperature)
    {
        ValidateSteamTemperature(temperature);
        // Maps 90..300 °C onto −1..1. For example, (90 − 195)/105 = −1, and 195 °C gives u = 0, so
        // the fit returns ≈ 829.8 kJ/kg there.
        double u = (temperature.DegC - 195) / 105;
        return Horner(LiquidEnthalpyCoefficients, u);
    }

    public static double LatentHeatKjPerKg(Temperature temperature)
    {
        ValidateSteamTemperature(temperature);
        // Uses kelvin, so u → 0 and the latent heat → 0 as T approaches 647.096 K.
        double u = 1 - (temperature.DegC + 273.15) / CriticalTemperatureK;
        return Math.Pow(u, WatsonExponent) * Horner(LatentHeatCoefficients, u);
    }

    public static double VaporEnthalpyKjPerKg(Temperature temperature) =>
        LiquidEnthalpyKjPerKg(temperature) + LatentHeatKjPerKg(temperature);

    public static double Quality(double enthalpyKjPerKg, Temperature temperature)
    {
        double hf = LiquidEnthalpyKjPerKg(temperature);
        double hfg = LatentHeatKjPerKg(temperature);
        if (hfg <= 0) throw new ArgumentOutOfRangeException(nameof(temperature), temperature.DegC, "Latent heat must be positive.");
        // Enthalpy below the liquid value gives 0, and enthalpy above the vapour value gives 1.
        return Math.Clamp((enthalpyKjPerKg - hf) / hfg, 0, 1);
    }

    private const double CriticalTemperatureK = 647.096;
    private const double CriticalPressureMPa = 22.064;
    private const double WatsonExponent = 0.38;
    /// <summary>
    /// Coefficients run in ascending powers, because Horner reads them from the end.
    /// </summary>
    private static readonly double[] LiquidEnthalpyCoefficients = [829.8123936393, 470.7528788474448, 26.535715287856835, 11.413643487602045, 4.615132234107313, 1.7737676417876798];
    private static readonly double[] LatentHeatCoefficients = [3088.735262527149, 1716.3488143145394, -7427.405999986187, 10935.698441069537, -5786.092088694264];

    private static double Horner(double[] coefficients, double x)
    {
        double sum = 0;
        // Computes c0 + x·(c1 + x·(c2 + …)) with one multiply-add per coefficient.
        for (int i = coefficients.Length - 1; i >= 0; i--) sum = (sum * x) + coefficients[i];
        return sum;
    }

    private static void ValidateSteamTemperature(Temperature temperature)
    {
        // IsFinite also rejects NaN, which the range comparisons alone would let through.
        if (!double.IsFinite(temperature.DegC) || temperature.DegC < 90 || temperature.DegC > 300)
            throw new ArgumentOutOfRangeException(nameof(temperature), temperature.DegC, "Saturated-steam enthalpy window is 90–300 °C. Got: " + temperature.DegC);
    }

    private static double SaturationPressureMPa(double tK)
    {
        // Newton trial points can leave the range. Clamping below 647.096 K keeps u positive, so
        // the fractional powers of u stay real.
        tK = Math.Clamp(tK, 363.15, 646);
        double u = 1 - tK / CriticalTemperatureK;
        double g = (-7.85951783 * u) + (1.84408259 * Math.Pow(u, 1.5)) - (11.7866497 * Math.Pow(u, 3)) + (22.6807411 * Math.Pow(u, 3.5)) - (15.9618719 * Math.Pow(u, 4)) + (1.80122502 * Math.Pow(u, 7.5));
        // Computes P = Pc·exp((Tc/T)·g) in MPa.
        return CriticalPressureMPa * Math.Exp((CriticalTemperatureK / tK) * g);
    }
}
