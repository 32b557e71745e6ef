/*
 * Estimates gas pseudo-critical temperature in degrees Rankine from gas specific gravity using
 * three quadratic fits. It also lowers a pseudo-critical temperature for H2S and CO2 content with
 * the Wichert-Aziz correction. Each fit validates the gravity before computing and validates the
 * resulting temperature before returning. The corrected entry points pass a fit's output straight
 * into the correction, and GasPseudoCriticalPressure repeats the same correction term when it
 * adjusts pressure.
 */
using System;
using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.PVT.Correlations;

/// <summary>
/// Pseudo-critical temperature calculations for gas systems.
/// </summary>
public static class GasPseudoCriticalTemperature
{
    /// <summary>
    /// Calculate pseudo-critical temperature from gas specific gravity.
    /// </summary>
    public static Temperature BySutton(GasSpecificGravity SGgas)
    {
        GravityBounds.Gas.Validate(SGgas.Dmnl, nameof(SGgas) + "." + nameof(SGgas.Dmnl));

        // For SGgas = 0.7: 169.2 + 244.65 - 36.26 = 377.59 °R.
        double result =
            169.2
            + 349.5 * SGgas.Dmnl
            - 74.0 * SGgas.Dmnl * SGgas.Dmnl;
        PseudoCriticalBounds.Temperature.Validate(Temperature.FromDegR(result), "Temperature.FromDegR(result)");
        return Temperature.FromDegR(result);
    }

    /// <summary>
    /// Calculate pseudo-critical temperature from gas specific gravity.
    /// </summary>
    public static Temperature ByStanding(GasSpecificGravity SGgas)
    {
        GravityBounds.Gas.Validate(SGgas.Dmnl, nameof(SGgas) + "." + nameof(SGgas.Dmnl));

        double result =
            168.0
            + 325.0 * SGgas.Dmnl
            - 12.5 * SGgas.Dmnl * SGgas.Dmnl;
        PseudoCriticalBounds.Temperature.Validate(Temperature.FromDegR(result), "Temperature.FromDegR(result)");
        return Temperature.FromDegR(result);
    }

    /// <summary>
    /// Calculate pseudo-critical temperature from gas specific gravity.
    /// </summary>
    public static Temperature ByStandingCondensate(GasSpecificGravity SGgas)
    {
        GravityBounds.Gas.Validate(SGgas.Dmnl, nameof(SGgas) + "." + nameof(SGgas.Dmnl));

        double result =
            187.0
            + 330.0 * SGgas.Dmnl
            - 71.5 * SGgas.Dmnl * SGgas.Dmnl;
        PseudoCriticalBounds.Temperature.Validate(Temperature.FromDegR(result), "Temperature.FromDegR(result)");
        return Temperature.FromDegR(result);
    }

    /// <summary>
    /// Wichert-Aziz corrected pseudo-critical temperature.
    /// </summary>
    public static Temperature CorrectedByWichertAziz(
        Temperature Tpc,
        double yH2S,
        double yCO2)
    {
        FractionBounds.Mole.Validate(yH2S, nameof(yH2S));
        FractionBounds.Mole.Validate(yCO2, nameof(yCO2));

        // A sums both acid-gas mole fractions while B is H2S alone, so H2S contributes to both
        // bracketed terms.
        double A = yH2S + yCO2;
        double B = yH2S;

        // Each bracket is zero at both 0 and 1; for example, A = 1 gives 1^0.9 - 1^1.6 = 0. So a
        // gas with no acid components, pure CO2 (A = 1, B = 0) and pure H2S (A = B = 1) all get a
        // zero correction.
        double correction =
            120.0
            * (Math.Pow(A, 0.9) - Math.Pow(A, 1.6))
            + 15.0
            * (Math.Pow(B, 0.5) - Math.Pow(B, 4.0));

        // The correction is subtracted, so a positive term lowers Tpc, and the lowered value must
        // still pass the pseudo-critical temperature bounds.
        Temperature result = Temperature.FromDegR(Tpc.DegR - correction);
        PseudoCriticalBounds.Temperature.Validate(result, nameof(result));
        return result;
    }

    /// <summary>
    /// Standing corrected pseudo-critical temperature.
    /// </summary>
    public static Temperature ByStandingCorrected(
        GasSpecificGravity SGgas,
        double yH2S,
        double yCO2)
    {
        // Standing's uncorrected Tpc is computed and validated first, then passed through the
        // acid-gas correction.
        return CorrectedByWichertAziz(
            ByStanding(SGgas),
            yH2S,
            yCO2);
    }

    /// <summary>
    /// Sutton corrected pseudo-critical temperature.
    /// </summary>
    public static Temperature BySuttonCorrected(
        GasSpecificGravity SGgas,
        double yH2S,
        double yCO2)
    {
        return CorrectedByWichertAziz(
            BySutton(SGgas),
            yH2S,
            yCO2);
    }
}
