/*
 * Converts solution gas–oil ratio, gas gravity, API gravity and reservoir temperature into a
 * bubble-point pressure using several empirical correlations in field units (scf/STB, °F, psi).
 * Every public method follows the same sequence: it calls ValidateOilInputs before any arithmetic,
 * evaluates its own closed-form expression, wraps the psi value in a Pressure, and checks that
 * value against the bubble-point bounds before returning it. No state is shared between calls.
 */
using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.PVT.Correlations;

/// <summary>
/// Solution GOR → bubble-point (saturation) pressure at the current reservoir temperature.
/// </summary>
/// <remarks>
/// <para>Every correlation here is a <c>(SGgas, SGoilAPI, Rso, T) → P</c>
/// function.</para>
///
/// <para>All inputs are validated through <see cref="GorBounds.Solution"/>
/// (the solution GOR must also be greater than zero),
/// <see cref="GravityBounds.Gas"/>, <see cref="GravityBounds.Api"/>, and
/// <see cref="TemperatureBounds.Reservoir"/>; the result is validated through
/// <see cref="PressureBounds.BubblePoint"/>.</para>
/// </remarks>
public static class BubblePointPressure
{
    public static Pressure ByStanding(GasSpecificGravity SGgas, ApiGravity SGoilAPI, SolutionRelation Rso, Temperature T)
    {
        // Validation runs before the formula, so Math.Pow and the division only ever see a
        // positive Rso and gravities already inside their bounds.
        ValidateOilInputs(SGgas, SGoilAPI, Rso, T);
        // Worked example: Rso = 500, SGgas = 0.8, API = 35 and T = 200 °F give (625^0.83 ≈ 209.2)
        // × (10^0.182 / 10^0.4375 ≈ 0.555) − 1.4 ≈ 114.8, and 18.2 × 114.8 ≈ 2090 psi.
        var result = Pressure.FromPsi(
            18.2 * (Math.Pow(Rso.ScfPerStb / SGgas.Dmnl, 0.83) * (Math.Pow(10, 0.00091 * T.DegF) / Math.Pow(10, 0.0125 * SGoilAPI.Dmnl)) - 1.4));
        PressureBounds.BubblePoint.Validate(result, "result");
        return result;
    }

    public static Pressure ByVasquezBeggs(GasSpecificGravity SGgas, ApiGravity SGoilAPI, SolutionRelation Rso, Temperature T)
    {
        ValidateOilInputs(SGgas, SGoilAPI, Rso, T);
        var const1 = 0.0362;
        var const2 = 1.0937;
        var const3 = 25.724;

        // A strict comparison is used here, so API exactly 30 keeps the first coefficient set and
        // only oils above 30 switch to the second.
        if(SGoilAPI.Dmnl > 30)
        {
            const1 = 0.0178;
            const2 = 1.187;
            const3 = 23.931;
        }

        // Solves Rso = const1·SGgas·p^const2·exp(const3·API/T_R) for p, which is why the result is
        // raised to 1/const2; T_R is °F + 459.67.
        var result = Pressure.FromPsi(
            Math.Pow(Rso.ScfPerStb / (const1 * SGgas.Dmnl * Math.Exp(const3 * (SGoilAPI.Dmnl / (T.DegF + 459.67)))), 1 / const2));
        PressureBounds.BubblePoint.Validate(result, "result");
        return result;
    }

    public static Pressure ByGlaso(GasSpecificGravity SGgas, ApiGravity SGoilAPI, SolutionRelation Rso, Temperature T)
    {
        ValidateOilInputs(SGgas, SGoilAPI, Rso, T);
        var a1 = 0.816;
        var a2 = 0.172;
        var a3 = -0.989;

        // Temperature enters this expression in °F, not Rankine, and the API exponent is negative,
        // so a higher API lowers rhs.
        var rhs = Math.Pow(Rso.ScfPerStb / SGgas.Dmnl, a1) * Math.Pow(T.DegF, a2) * Math.Pow(SGoilAPI.Dmnl, a3);
        // log10(p) is a quadratic in log10(rhs), and log10(rhs) is evaluated three times.
        var result = Pressure.FromPsi(Math.Pow(10, 1.7669 + 1.7447 * Math.Log10(rhs) - 0.30218 * Math.Log10(rhs) * Math.Log10(rhs)));
        PressureBounds.BubblePoint.Validate(result, "result");
        return result;
    }

    public static Pressure ByAlMarhoun(GasSpecificGravity SGgas, ApiGravity SGoilAPI, SolutionRelation Rso, Temperature T)
    {
        ValidateOilInputs(SGgas, SGoilAPI, Rso, T);
        var C = 0.00538088;
        var a = 0.715082;
        var b = -1.87784;
        var c = 3.1437;
        var d = 1.32657;
        // Converts API to oil specific gravity; for example, API 35 gives 141.5 / 166.5 ≈ 0.85.
        // Rankine is formed below with +460, not the +459.67 used by Vasquez–Beggs.
        var oilSg = 141.5 / (131.5 + SGoilAPI.Dmnl);

        var result = Pressure.FromPsi(
            C * Math.Pow(Rso.ScfPerStb, a) * Math.Pow(SGgas.Dmnl, b) * Math.Pow(oilSg, c) * Math.Pow(T.DegF + 460, d));
        PressureBounds.BubblePoint.Validate(result, "result");
        return result;
    }

    public static Pressure ByPetroskyFarshad(GasSpecificGravity SGgas, ApiGravity SGoilAPI, SolutionRelation Rso, Temperature T)
    {
        ValidateOilInputs(SGgas, SGoilAPI, Rso, T);
        var x1 =
            0.0007916 * Math.Pow(SGoilAPI.Dmnl, 1.5410) -
            0.00004561 * Math.Pow(T.DegF, 1.3911);
        // The constant 1391.051 is subtracted after the power term, so a small Rso can push the
        // value to zero or below before the result check runs.
        var result = Pressure.FromPsi(
            112.727 * Math.Pow(Rso.ScfPerStb, 0.577421) / (
                Math.Pow(SGgas.Dmnl, 0.8439) *
                Math.Pow(10, x1)) - 1391.051);
        PressureBounds.BubblePoint.Validate(result, "result");
        return result;
    }

    public static Pressure ByDoklaOsman(GasSpecificGravity SGgas, ApiGravity SGoilAPI, SolutionRelation Rso, Temperature T)
    {
        ValidateOilInputs(SGgas, SGoilAPI, Rso, T);
        // Same power-law shape as Al-Marhoun, with its own constants; a negative exponent on
        // temperature makes the pressure fall as temperature rises.
        var C = 8363.86;
        var a = 0.724047;
        var b = -1.01049;
        var c = 0.107991;
        var d = -0.952584;
        var oilSg = 141.5 / (131.5 + SGoilAPI.Dmnl);

        var result = Pressure.FromPsi(
            C * Math.Pow(Rso.ScfPerStb, a) * Math.Pow(SGgas.Dmnl, b) * Math.Pow(oilSg, c) * Math.Pow(T.DegF + 460, d));
        PressureBounds.BubblePoint.Validate(result, "result");
        return result;
    }

    /// <summary>
    /// Dindoruk–Christman bubble-point correlation.
    /// </summary>
    public static Pressure ByDindorukChristman(GasSpecificGravity SGgas, ApiGravity SGoilAPI, SolutionRelation Rso, Temperature T)
    {
        ValidateOilInputs(SGgas, SGoilAPI, Rso, T);
        var d1 = 0.000000000142828;
        var d2 = 2.844591797;
        var d3 = -0.000674896;
        var d4 = 1.225226436;
        var d5 = 0.033383304;
        var d6 = -0.272945957;
        var d7 = -0.084226069;
        var d8 = 1.869979257;
        var d9 = 1.221486524;
        var d10 = 1.370508349;
        var d11 = 0.011688308;

        // Evaluates (d5 + 2·Rso^d6 / SGgas^d7)^−2, which scales the temperature-and-API term that
        // becomes the base-10 exponent below.
        var computeInParentheses = Math.Pow(d5 + ((2 * Math.Pow(Rso.ScfPerStb, d6)) / (Math.Pow(SGgas.Dmnl, d7))), -2);
        var powerTerm = ((d1 * Math.Pow(T.DegF, d2)) + (d3 * Math.Pow(SGoilAPI.Dmnl, d4))) * computeInParentheses;

        var result = Pressure.FromPsi(
            d8 * ((Math.Pow(Rso.ScfPerStb, d9) / (Math.Pow(SGgas.Dmnl, d10))) * Math.Pow(10, powerTerm) + d11));
        PressureBounds.BubblePoint.Validate(result, "result");
        return result;
    }

    private static void ValidateOilInputs(GasSpecificGravity SGgas, ApiGravity SGoilAPI, SolutionRelation Rso,
        Temperature T)
    {
        // Parameter names such as "SGgas.Dmnl" identify which input failed in the validation
        // exception.
        GravityBounds.Gas.Validate(SGgas.Dmnl, nameof(SGgas) + "." + nameof(SGgas.Dmnl));
        GravityBounds.Api.Validate(SGoilAPI.Dmnl, nameof(SGoilAPI) + "." + nameof(SGoilAPI.Dmnl));
        GorBounds.Solution.Validate(Rso.ScfPerStb, nameof(Rso));
        // Zero is rejected explicitly on top of the GOR bounds. In Glaso it would make Log10(rhs)
        // negative infinity.
        if (Rso.ScfPerStb == 0)
        {
            throw new ArgumentOutOfRangeException(nameof(Rso),
                "Solution GOR must be greater than 0 SCF/STB. Got: 0");
        }

        TemperatureBounds.Reservoir.Validate(T, nameof(T));
    }
}
