using System;
using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.PVT.Correlations;

/// <summary>
/// Carbon dioxide viscosity using the Fenghour, Wakeham, and Vesovic (1998)
/// correlation combined with the Span and Wagner (1996) equation of state.
/// </summary>
public static class Co2Viscosity
{
    /// <summary>
    /// Fenghour, Wakeham, and Vesovic (1998) CO2 viscosity correlation.
    /// </summary>
    /// <param name="density">CO2 density from Span and Wagner EOS.</param>
    /// <param name="T">Absolute temperature.</param>
    /// <returns>Dynamic viscosity in centipoise.</returns>
    public static Viscosity ByFenghour1998(Density density, Temperature T)
    {
        // Runs before any density work. NaN and infinity fail the IsFinite test, so only finite
        // temperatures inside the fitted range reach the correlation.
        if (!double.IsFinite(T.DegK) || T.DegK < 216.592 || T.DegK > 1100.0)
            throw new ArgumentOutOfRangeException(nameof(T), T.DegK,
                $"CO2 Fenghour temperature must be between {216.592} and 1100 K. Got: {T.DegK}");
        DensityBounds.Any.Validate(density, nameof(density));
        // ViscosityMicroPaS returns µPa·s. One cP is 1000 µPa·s, so 15 µPa·s becomes 0.015 cP.
        Viscosity result = Viscosity.FromCP(ViscosityMicroPaS(density.KgPerM3, T.DegK) * 0.001);
        ViscosityBounds.Any.Validate(result, nameof(result));
        return result;
    }

    /// <summary>
    /// Fenghour, Wakeham, and Vesovic (1998) CO2 viscosity correlation with
    /// density calculated from the Span and Wagner EOS at pressure and temperature.
    /// </summary>
    /// <param name="P">Absolute pressure.</param>
    /// <param name="T">Absolute temperature.</param>
    /// <returns>Dynamic viscosity in centipoise.</returns>
    public static Viscosity ByFenghour1998(Pressure P, Temperature T)
    {
        // Density comes from the Span and Wagner EOS at the same P and T. The density overload
        // then checks the temperature range.
        Density density = Co2SpanWagner.Density(P, T);
        return ByFenghour1998(density, T);
    }

    private const double EpsilonK = 251.196;
    private const double Mu0Prefactor = 1.00697;
    private static readonly double[] CollisionA =
    [
        0.235156,
        -0.491266,
        0.05211155,
        0.05347906,
        -0.01537102
    ];

    private const double D11 = 0.4071119e-2;
    private const double D21 = 0.7198037e-4;
    private const double D64 = 0.2411697e-16;
    private const double D81 = 0.2971072e-22;
    private const double D82 = -0.1627888e-22;

    private static double ViscosityMicroPaS(double rhoKgPerM3, double tK)
    {
        // T* is always positive because T was checked to be at least 216.592 K, so Math.Log is
        // defined.
        double tStar = tK / EpsilonK;
        double lnTStar = Math.Log(tStar);

        double lnOmega = CollisionA[0];
        double pow = 1.0;

        // Builds ln Ω = a0 + a1·lnT* + … + a4·lnT*^4. pow holds lnT*^i, so CollisionA order must
        // stay ascending.
        for (int i = 1; i < CollisionA.Length; i++)
        {
            pow *= lnTStar;
            lnOmega += CollisionA[i] * pow;
        }

        double omega = Math.Exp(lnOmega);
        double mu0 = Mu0Prefactor * Math.Sqrt(tK) / omega;

        double rho2 = rhoKgPerM3 * rhoKgPerM3;
        double rho4 = rho2 * rho2;
        double rho6 = rho4 * rho2;
        double rho8 = rho6 * rho2;

        // The excess term is a pure density polynomial with no constant, so at zero density the
        // result is just the dilute-gas mu0.
        double muR =
            D11 * rhoKgPerM3 +
            D21 * rho2 +
            D64 * rho6 / (tStar * tStar * tStar) +
            D81 * rho8 +
            D82 * rho8 / tStar;

        return mu0 + muR;
    }
}
