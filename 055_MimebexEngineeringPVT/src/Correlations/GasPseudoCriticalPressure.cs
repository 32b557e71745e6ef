/*
 * Estimates gas pseudo-critical pressure in psi from gas specific gravity using three quadratic
 * fits. It also adjusts a pseudo-critical pressure for H2S and CO2 content with the Wichert-Aziz
 * correction. Each fit validates the gravity first and the computed pressure last, so input or
 * output outside the bounds throws instead of returning. The corrected entry points build Tpc and
 * Ppc from the same correlation family and pass both to CorrectedByWichertAziz, which needs the
 * uncorrected Tpc to derive the adjusted pressure.
 */
using System;
using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.PVT.Correlations;

/// <summary>
/// Pseudo-critical pressure calculations for gas systems.
/// </summary>
public static class GasPseudoCriticalPressure
{
    /// <summary>
    /// Calculate pseudo-critical pressure from gas specific gravity.
    /// </summary>
    public static Pressure BySutton(GasSpecificGravity SGgas)
    {
        GravityBounds.Gas.Validate(SGgas.Dmnl, nameof(SGgas) + "." + nameof(SGgas.Dmnl));

        // For SGgas = 0.7: 756.8 - 91.7 - 1.764 = 663.336 psi.
        double result =
            756.8
            - 131.0 * SGgas.Dmnl
            - 3.6 * SGgas.Dmnl * SGgas.Dmnl;
        PseudoCriticalBounds.Pressure.Validate(Pressure.FromPsi(result), "Pressure.FromPsi(result)");
        return Pressure.FromPsi(result);
    }

    /// <summary>
    /// Calculate pseudo-critical pressure from gas specific gravity.
    /// </summary>
    public static Pressure ByStanding(GasSpecificGravity SGgas)
    {
        GravityBounds.Gas.Validate(SGgas.Dmnl, nameof(SGgas) + "." + nameof(SGgas.Dmnl));

        // Unlike Sutton, the linear term is positive, so this curve rises until SGgas = 0.2 (where
        // 15 - 75·SG = 0) and falls after that.
        double result =
            677.0
            + 15.0 * SGgas.Dmnl
            - 37.5 * SGgas.Dmnl * SGgas.Dmnl;
        PseudoCriticalBounds.Pressure.Validate(Pressure.FromPsi(result), "Pressure.FromPsi(result)");
        return Pressure.FromPsi(result);
    }

    /// <summary>
    /// Calculate pseudo-critical pressure from gas specific gravity.
    /// </summary>
    public static Pressure ByStandingCondensate(GasSpecificGravity SGgas)
    {
        GravityBounds.Gas.Validate(SGgas.Dmnl, nameof(SGgas) + "." + nameof(SGgas.Dmnl));

        double result =
            706.0
            - 51.7 * SGgas.Dmnl
            - 11.1 * SGgas.Dmnl * SGgas.Dmnl;
        PseudoCriticalBounds.Pressure.Validate(Pressure.FromPsi(result), "Pressure.FromPsi(result)");
        return Pressure.FromPsi(result);
    }

    /// <summary>
    /// Wichert-Aziz corrected pseudo-critical pressure.
    /// </summary>
    public static Pressure CorrectedByWichertAziz(
        Temperature Tpc,
        Pressure Ppc,
        double yH2S,
        double yCO2)
    {
        FractionBounds.Mole.Validate(yH2S, nameof(yH2S));
        FractionBounds.Mole.Validate(yCO2, nameof(yCO2));

        // A is the combined acid-gas mole fraction and B is the H2S fraction alone. The correction
        // below is the same term that GasPseudoCriticalTemperature.CorrectedByWichertAziz
        // subtracts from Tpc.
        double A = yH2S + yCO2;
        double B = yH2S;

        // Tpc prime
        double correction =
            120.0
            * (Math.Pow(A, 0.9) - Math.Pow(A, 1.6))
            + 15.0
            * (Math.Pow(B, 0.5) - Math.Pow(B, 4.0));
        // With no acid gas (A = B = 0), the correction is 0, TpcPrime equals Tpc, and the
        // expression below returns Ppc unchanged. The denominator uses the uncorrected Tpc, not
        // TpcPrime.
        double TpcPrime = Tpc.DegR - correction;

        // Ppc prime
        Pressure result = Pressure.FromPsi(
            (Ppc.Psi * TpcPrime) / (Tpc.DegR + B * (1.0 - B) * correction));

        PseudoCriticalBounds.Pressure.Validate(result, nameof(result));
        return result;
    }

    /// <summary>
    /// Standing corrected pseudo-critical pressure.
    /// </summary>
    public static Pressure ByStandingCorrected(
        GasSpecificGravity SGgas,
        double yH2S,
        double yCO2)
    {
        // Tpc and Ppc both come from Standing, so the correction scales a pair from one
        // correlation family.
        Temperature Tpc =
            GasPseudoCriticalTemperature.ByStanding(SGgas);

        Pressure Ppc =
            ByStanding(SGgas);

        return CorrectedByWichertAziz(Tpc, Ppc, yH2S, yCO2);
    }

    /// <summary>
    /// Sutton corrected pseudo-critical pressure.
    /// </summary>
    public static Pressure BySuttonCorrected(
        GasSpecificGravity SGgas,
        double yH2S,
        double yCO2)
    {
        Temperature Tpc =
            GasPseudoCriticalTemperature.BySutton(SGgas);

        Pressure Ppc =
            BySutton(SGgas);

        return CorrectedByWichertAziz(Tpc, Ppc, yH2S, yCO2);
    }
}
