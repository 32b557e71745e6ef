using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.PVT.Correlations;

/// <summary>
/// Solution gas-water relation correlations for pure water and reservoir-water solubility.
/// </summary>
public static class SolutionGasWaterRelation
{
    /// <summary>
    /// Computes solution gas-water ratio for pure water using Mccain (1990).
    /// </summary>
    /// <param name="P">Reservoir pressure.</param>
    /// <param name="T">Reservoir temperature.</param>
    /// <returns>Gas-water ratio in SCF/STB.</returns>
    public static SolutionRelation PureWaterByMcCain(Pressure P , Temperature T)
    {
        PressureBounds.Reservoir.Validate(P , nameof(P));
        // Temperature is checked against the broad Any bounds, while pressure uses reservoir
        // bounds.
        TemperatureBounds.Any.Validate(T , nameof(T));

        double T2 = T.DegF * T.DegF;
        double T3 = T2 * T.DegF;
        double T4 = T3 * T.DegF;

        double A = 8.15839 - 0.0612265 * T.DegF + 0.000191663 * T2 - 0.00000021654 * T3;
        double B = 0.0101021 - 0.0000744241 * T.DegF + 0.000000305553 * T2 - 0.000000000294883 * T3;
        // The leading -1e-7 scales the whole quartic, so C stays a small pressure-squared
        // coefficient.
        double C = -0.0000001 * ( 9.02505 - 0.130237 * T.DegF + 0.000853425 * T2 - 0.00000234122 * T3 + 0.00000000237049 * T4 );

        // The result is quadratic in pressure: A + B·P + C·P², where A, B and C are polynomials in
        // °F.
        double result = A + B * P.Psi + C * P.Psi * P.Psi;
        GorBounds.Solution.Validate(result , "Rswp");
        return SolutionRelation.FromScfPerStb(result);
    }

    /// <summary>
    /// Computes solution gas-water ratio for reservoir water using MC Cain (1990).
    /// </summary>
    /// <param name="Rswp">Gas-water ratio in pure water.</param>
    /// <param name="salinity">The salinity percentage.</param>
    /// <param name="T">Reservoir temperature.</param>
    /// <returns>Gas-water ratio in SCF/STB.</returns>
    public static SolutionRelation ReservoirWaterByMcCain(SolutionRelation Rswp , Salinity salinity , Temperature T)
    {
        // Rswp must be strictly positive, so zero is rejected here instead of passing through to
        // the power term.
        Validate.That(Rswp.ScfPerStb , "Rswp.ScfPerStb").IsPositive();
        SalinityBounds.Any.Validate(salinity , nameof(salinity));
        TemperatureBounds.Any.Validate(T , nameof(T));

        // Salinity is in percent. Zero salinity gives a factor of 1, so Rsw equals Rswp; any
        // positive salinity lowers Rsw below Rswp.
        double Rsw = Rswp.ScfPerStb * Math.Pow(10.0 , -0.0840655 * salinity.Percent * Math.Pow(T.DegF , -0.285854));
        GorBounds.Solution.Validate(Rsw , nameof(Rsw));
        return SolutionRelation.FromScfPerStb(Rsw);
    }
}
