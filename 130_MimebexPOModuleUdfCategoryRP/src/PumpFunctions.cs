/*
 * Exposes the pump side of rod pump design as Excel worksheet functions named under PO.RP.Pump,
 * each a thin wrapper that forwards its arguments unchanged and in the same order to a like-named
 * method of Pump and returns that double. The class holds no state, so the functions can be called
 * in any order. In a worksheet their outputs chain into one another by the parameter descriptions:
 * PlungerOvertravel gives the ep of EffectiveStroke, whose Sp feeds Displacement, whose PD feeds
 * EffectiveDisplacement, Fillage and VolumetricEfficiency; SubmergencePressure feeds the Psub of
 * IntakePressure.
 */
using Mimebex.Excel.Functions.Core;
using Mimebex.Engineering.AL.RP;

namespace Mimebex.PO.Module.Udf.Category.RP;

/// <summary>
/// Excel UDFs for rod pump calculations.
/// </summary>
public static class PumpFunctions
{
    /// <summary>
    /// Calculates theoretical pump displacement.
    /// </summary>
    [ExcelUDF(
        UnicodeName = "PO.RP.Pump.Displacement",
        Description = "Calculates theoretical pump displacement, [bbl/d].")]
    public static double Displacement(
        [ExcelUDFParameter(UnicodeName = "Ap", Description = "Plunger area, [in2].")]
        double plungerArea,
        [ExcelUDFParameter(UnicodeName = "Sp", Description = "Effective plunger stroke, [in].")]
        double effectiveStroke,
        [ExcelUDFParameter(UnicodeName = "N", Description = "Pumping speed, [SPM].")]
        double pumpingSpeed)
    {
        // Nothing is converted here, so the inputs must already be in in², in and SPM for the
        // result to come out in bbl/d. Sp is the effective plunger stroke, such as the result of
        // PO.RP.Pump.Stroke.Eff, not the surface stroke S.
        return Pump.Displacement(plungerArea, effectiveStroke, pumpingSpeed);
    }

    /// <summary>
    /// Calculates theoretical pump displacement from plunger diameter.
    /// </summary>
    [ExcelUDF(
        UnicodeName = "PO.RP.Pump.Displacement.FromDiameter",
        Description = "Calculates theoretical pump displacement from plunger diameter, [bbl/d].")]
    public static double DisplacementFromDiameter(
        [ExcelUDFParameter(UnicodeName = "d", Description = "Plunger diameter, [in].")]
        double plungerDiameter,
        [ExcelUDFParameter(UnicodeName = "Sp", Description = "Effective plunger stroke, [in].")]
        double effectiveStroke,
        [ExcelUDFParameter(UnicodeName = "N", Description = "Pumping speed, [SPM].")]
        double pumpingSpeed)
    {
        // Same contract as Displacement, but the first argument is a diameter and turning it into
        // an area is left to Pump.DisplacementFromDiameter, so passing an area here gives a wrong
        // result.
        return Pump.DisplacementFromDiameter(plungerDiameter, effectiveStroke, pumpingSpeed);
    }

    /// <summary>
    /// Calculates effective pump displacement accounting for fillage.
    /// </summary>
    [ExcelUDF(
        UnicodeName = "PO.RP.Pump.Disp.Eff",
        Description = "Calculates effective pump displacement accounting for fillage, [bbl/d].")]
    public static double EffectiveDisplacement(
        [ExcelUDFParameter(UnicodeName = "PD", Description = "Theoretical pump displacement, [bbl/d].")]
        double theoreticalDisplacement,
        [ExcelUDFParameter(UnicodeName = "F", Description = "Pump fillage, [fraction].")]
        double fillage)
    {
        // Fillage is taken as a fraction, so a cell holding 85 for 85% must be divided by 100
        // before it is passed; this wrapper does no scaling.
        return Pump.EffectiveDisplacement(theoreticalDisplacement, fillage);
    }

    /// <summary>
    /// Calculates pump fillage.
    /// Fillage = Actual Production / Theoretical Displacement
    /// </summary>
    [ExcelUDF(
        UnicodeName = "PO.RP.Pump.Fillage",
        Description = "Calculates pump fillage from actual and theoretical production, [fraction].")]
    public static double Fillage(
        [ExcelUDFParameter(UnicodeName = "Qa", Description = "Actual production rate, [bbl/d].")]
        double actualProduction,
        [ExcelUDFParameter(UnicodeName = "PD", Description = "Theoretical pump displacement, [bbl/d].")]
        double theoreticalDisplacement)
    {
        // Takes the same two arguments in the same order as VolumetricEfficiency, and both
        // summaries give the same ratio, but each forwards to its own Pump method, so each result
        // comes from that method.
        return Pump.Fillage(actualProduction, theoreticalDisplacement);
    }

    /// <summary>
    /// Calculates volumetric efficiency.
    /// Eff_vol = Actual Production / Theoretical Displacement
    /// </summary>
    [ExcelUDF(
        UnicodeName = "PO.RP.Pump.VolEff",
        Description = "Calculates volumetric efficiency of the pump system, [fraction].")]
    public static double VolumetricEfficiency(
        [ExcelUDFParameter(UnicodeName = "Qa", Description = "Actual production rate, [bbl/d].")]
        double actualProduction,
        [ExcelUDFParameter(UnicodeName = "PD", Description = "Theoretical pump displacement, [bbl/d].")]
        double theoreticalDisplacement)
    {
        // PD is the theoretical displacement from PO.RP.Pump.Displacement or its diameter form, in
        // the same bbl/d as Qa, so the ratio has no units.
        return Pump.VolumetricEfficiency(actualProduction, theoreticalDisplacement);
    }

    /// <summary>
    /// Calculates the effective plunger stroke from the surface stroke, the rod
    /// stretches, and the plunger overtravel: Sp = S + e_p − (ΔLr + ΔLt).
    /// </summary>
    [ExcelUDF(
        UnicodeName = "PO.RP.Pump.Stroke.Eff",
        Description = "Calculates effective plunger stroke from surface stroke, stretch and plunger overtravel, Sp = S + e_p − (ΔLr + ΔLt) (Economides Eq. 20-9), [in].")]
    public static double EffectiveStroke(
        [ExcelUDFParameter(UnicodeName = "S", Description = "Surface (polished rod) stroke length, [in].")]
        double surfaceStroke,
        [ExcelUDFParameter(UnicodeName = "ΔLr", Description = "Rod string stretch under the fluid load only, [in].")]
        double rodStretch,
        [ExcelUDFParameter(UnicodeName = "ΔLt", Description = "Tubing stretch under load, [in].")]
        double tubingStretch,
        [ExcelUDFParameter(UnicodeName = "ep", Description = "Optional. Plunger overtravel from rod-string acceleration, [in]. Omitted: 0.")]
        double plungerOvertravel = 0.0)
    {
        // The C# parameters run S, ΔLr, ΔLt, ep, and that order is kept in the call to
        // Pump.EffectiveStrokeLength. With ep left at its 0.0 default, the summary formula gives S
        // − (ΔLr + ΔLt); for example, S = 100, ΔLr = 4.5 and ΔLt = 0.5 give 95 in.
        return Pump.EffectiveStrokeLength(surfaceStroke, rodStretch, tubingStretch, plungerOvertravel);
    }

    /// <summary>
    /// Calculates submergence pressure.
    /// Psub = h × G
    /// </summary>
    [ExcelUDF(
        UnicodeName = "PO.RP.Pump.Psub",
        Description = "Calculates submergence pressure from fluid column height, [psi].")]
    public static double SubmergencePressure(
        [ExcelUDFParameter(UnicodeName = "h", Description = "Fluid column height above pump (submergence), [ft].")]
        double submergence,
        [ExcelUDFParameter(UnicodeName = "G", Description = "Fluid pressure gradient, [psi/ft].")]
        double fluidGradient)
    {
        // h is the liquid height above the pump, not the depth H to the fluid level that NetLift
        // takes. By the summary formula, 500 ft with 0.433 psi/ft gives 216.5 psi, which becomes
        // the Psub input of PO.RP.Pump.PIP.
        return Pump.SubmergencePressure(submergence, fluidGradient);
    }

    /// <summary>
    /// Calculates pump intake pressure (PIP).
    /// PIP = Pwf + Psub
    /// </summary>
    [ExcelUDF(
        UnicodeName = "PO.RP.Pump.PIP",
        Description = "Calculates pump intake pressure (PIP), [psi].")]
    public static double IntakePressure(
        [ExcelUDFParameter(UnicodeName = "Pwf", Description = "Flowing bottomhole pressure, [psi].")]
        double bottomholePressure,
        [ExcelUDFParameter(UnicodeName = "Psub", Description = "Submergence pressure, [psi].")]
        double submergencePressure)
    {
        // Both inputs are in psi and are forwarded in the order Pwf, Psub; Psub is normally the
        // result of PO.RP.Pump.Psub.
        return Pump.IntakePressure(bottomholePressure, submergencePressure);
    }

    /// <summary>
    /// Calculates plunger overtravel from rod-string acceleration, e_p = 5.79e-4·S·L²·N²/E
    /// for steel rods (overtravel term of Economides Eq. 20-10).
    /// </summary>
    [ExcelUDF(
        UnicodeName = "PO.RP.Pump.Overtravel",
        Description = "Calculates plunger overtravel from rod-string acceleration, e_p = 5.79e-4·S·L²·N²/E for steel rods (overtravel term of Economides Eq. 20-10), [in].")]
    public static double PlungerOvertravel(
        [ExcelUDFParameter(UnicodeName = "S", Description = "Surface (polished rod) stroke length, [in].")]
        double surfaceStroke,
        [ExcelUDFParameter(UnicodeName = "L", Description = "Rod string length, [ft].")]
        double rodLength,
        [ExcelUDFParameter(UnicodeName = "N", Description = "Pumping speed, [SPM].")]
        double pumpingSpeed)
    {
        // The result is in inches and is meant as the optional ep argument of
        // PO.RP.Pump.Stroke.Eff; by the summary it holds for steel rods only, and the rod length
        // is in feet while the stroke is in inches.
        return Pump.PlungerOvertravel(surfaceStroke, rodLength, pumpingSpeed);
    }

    /// <summary>
    /// Calculates the net lift the pump works against, L_N = H + p_tf/(0.433·SG) (Economides Eq. 20-14).
    /// </summary>
    [ExcelUDF(
        UnicodeName = "PO.RP.Pump.NetLift",
        Description = "Calculates the net lift the pump works against, L_N = H + p_tf/(0.433·SG) (Economides Eq. 20-14), [ft].")]
    public static double NetLift(
        [ExcelUDFParameter(UnicodeName = "H", Description = "Depth from surface to the annulus fluid level; the pump depth when pumped off, [ft].")]
        double fluidLevel,
        [ExcelUDFParameter(UnicodeName = "p_tf", Description = "Flowing surface tubing pressure, gauge, [psi].")]
        double tubingPressure,
        [ExcelUDFParameter(UnicodeName = "SG", Description = "Produced liquid specific gravity (water = 1), [dimensionless].")]
        double liquidSpecificGravity)
    {
        // The summary formula turns the gauge tubing pressure into feet of liquid head before
        // adding it to H; for example, p_tf = 100 psi and SG = 1 add about 230.9 ft, so H = 4,000
        // ft gives about 4,230.9 ft.
        return Pump.NetLift(fluidLevel, tubingPressure, liquidSpecificGravity);
    }
}
