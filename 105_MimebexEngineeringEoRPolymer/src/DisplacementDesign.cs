/*
 * Builds polymer-flood fractional-flow constructions and Welge recovery estimates from Corey water
 * cuts. ByPope1980 finds a tangent to the polymer water-cut curve drawn from a point shifted by
 * net retention and turns its slope into polymer breakthrough pore volumes. It then locates the
 * oil bank where that same line meets the plain-water curve. RecoveryPoreVolumes reuses the same
 * tangent search through WelgeFront, with the intercept set to connate water. MobilityRatio and
 * TargetViscosity are inverse endpoint formulas, and RequiredSlugPoreVolumes forwards to
 * Retention.
 */
using Mimebex.Engineering.Core.Displacement;
using Mimebex.Engineering.Core.Exceptions;
using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.Core.Validation;
using Mimebex.Numerics;

namespace Mimebex.Engineering.EoR.Polymer;

/// <summary>
/// Pope fractional-flow design, breakthrough times, slug sizing, and Welge recovery for polymer flood.
/// </summary>
public static class DisplacementDesign
{
    /// <summary>
    /// Sample count for the scans in OilBankOnWaterCurve and WelgeRecovery. With indices 1 to 400
    /// the range splits into 400 equal steps, and the left end itself is never sampled.
    /// </summary>
    private const int SampleCount = 401;

    /// <summary>
    /// Builds Pope (1980) oil-bank and polymer-front saturations with retention delay in pore volumes.
    /// </summary>
    public static PolymerFloodConstruction ByPope1980(
        Viscosity polymerViscosity,
        Viscosity waterViscosity,
        Viscosity oilViscosity,
        CoreyWaterOil rock,
        double adsorptionDelayPoreVolumes,
        double inaccessiblePoreVolume)
    {
        ArgumentNullException.ThrowIfNull(rock);
        ViscosityBounds.Any.Validate(polymerViscosity, nameof(polymerViscosity));
        ViscosityBounds.Any.Validate(waterViscosity, nameof(waterViscosity));
        ViscosityBounds.Any.Validate(oilViscosity, nameof(oilViscosity));
        if (adsorptionDelayPoreVolumes < 0.0)
        {
            throw new ArgumentOutOfRangeException(
                nameof(adsorptionDelayPoreVolumes),
                adsorptionDelayPoreVolumes,
                "Adsorption delay in pore volumes must be ≥ 0.");
        }

        PolymerBounds.InaccessiblePoreVolume.Validate(inaccessiblePoreVolume, nameof(inaccessiblePoreVolume));

        // Net retention delay: adsorption is offset by inaccessible pore volume, so dEff is
        // negative when inaccessible pore volume exceeds adsorption.
        var dEff = adsorptionDelayPoreVolumes - inaccessiblePoreVolume;
        var swc = rock.ConnateWater;
        var swMax = 1.0 - rock.ResidualOil;

        var fwPolymer = new WaterCutCurve(polymerViscosity, oilViscosity, rock);
        var (swP, fwfPolymer) = TangentFromDelay(fwPolymer, swc, swMax, dEff);
        // This is the slope of a line from saturation -dEff at zero flow to the front point. For
        // example, swP 0.6, fwf 0.9 and dEff 0.3 give 0.9 / 0.9 = 1, so polymerPoreVolumes is 1.0.
        // The negated comparison also rejects NaN.
        var slope = fwfPolymer / (swP + dEff);
        if (!(slope > 0.0) || !double.IsFinite(slope))
        {
            throw new ConvergenceException("Polymer-front specific velocity must be finite and positive.");
        }
        var polymerPoreVolumes = 1.0 / slope;

        // Scans the water curve between connate water and swP for the point closest to the same
        // line, giving the oil-bank saturation and its water cut.
        var (swOb, fwfWater) = OilBankOnWaterCurve(
            sw => FractionalFlow.WaterCut(sw, waterViscosity, oilViscosity, rock),
            swc,
            swP,
            slope,
            dEff);
        // The oil bank is measured from connate water, so its specific velocity is fw over swOb -
        // swc. The 1e-12 floor keeps the division finite when swOb sits on swc.
        var oilBankSlope = fwfWater / Math.Max(swOb - swc, 1e-12);
        var waterPoreVolumes = 1.0 / oilBankSlope;

        if (!double.IsFinite(waterPoreVolumes) || waterPoreVolumes <= 0.0 || !double.IsFinite(polymerPoreVolumes) || polymerPoreVolumes <= 0.0)
        {
            throw new ConvergenceException("Breakthrough times must be finite and positive.");
        }

        // Water breakthrough may not lag the polymer front by more than 1e-9. When it would, the
        // oil bank collapses onto the polymer front's saturation and time.
        if (waterPoreVolumes > polymerPoreVolumes + 1e-9)
        {
            waterPoreVolumes = polymerPoreVolumes;
            swOb = swP;
        }

        SaturationBounds.Water.Validate(swP, nameof(swP));
        SaturationBounds.Water.Validate(swOb, nameof(swOb));
        return new PolymerFloodConstruction(
            swP,
            swOb,
            polymerPoreVolumes,
            waterPoreVolumes,
            adsorptionDelayPoreVolumes,
            inaccessiblePoreVolume);
    }

    /// <summary>
    /// Mobility ratio of the displacing phase over oil at endpoint relative permeabilities.
    /// </summary>
    public static double MobilityRatio(
        Viscosity displacingViscosity,
        Viscosity oilViscosity,
        double krwMax,
        double kroMax)
    {
        ViscosityBounds.Any.Validate(displacingViscosity, nameof(displacingViscosity));
        ViscosityBounds.Any.Validate(oilViscosity, nameof(oilViscosity));
        RelPermBounds.Endpoint.Validate(krwMax, nameof(krwMax));
        RelPermBounds.Endpoint.Validate(kroMax, nameof(kroMax));
        if (krwMax <= 0.0 || kroMax <= 0.0)
        {
            throw new ArgumentOutOfRangeException(nameof(krwMax), "Mobility-ratio endpoints must be positive.");
        }

        // Ratio of endpoint mobilities kr/μ. For example, krwMax 0.3, kroMax 0.9, displacing 1 cP
        // and oil 10 cP give (0.3/1)/(0.9/10) ≈ 3.33.
        var m = (krwMax / displacingViscosity.CP) / (kroMax / oilViscosity.CP);
        PolymerBounds.MobilityRatio.Validate(m, nameof(m));
        return m;
    }

    /// <summary>
    /// Target polymer viscosity for a desired design mobility ratio.
    /// </summary>
    public static Viscosity TargetViscosity(
        double designMobilityRatio,
        Viscosity oilViscosity,
        double krwMax,
        double kroMax)
    {
        PolymerBounds.MobilityRatio.Validate(designMobilityRatio, nameof(designMobilityRatio));
        ViscosityBounds.Any.Validate(oilViscosity, nameof(oilViscosity));
        RelPermBounds.Endpoint.Validate(krwMax, nameof(krwMax));
        RelPermBounds.Endpoint.Validate(kroMax, nameof(kroMax));
        if (krwMax <= 0.0 || kroMax <= 0.0)
        {
            throw new ArgumentOutOfRangeException(nameof(krwMax), "Target-viscosity endpoints must be positive.");
        }

        // MobilityRatio solved for the displacing viscosity. For example, krwMax 0.3, kroMax 0.9,
        // oil 10 cP and a target ratio of 1 give (1/3)·10/1 ≈ 3.33 cP.
        var cp = (krwMax / kroMax) * oilViscosity.CP / designMobilityRatio;
        var result = Viscosity.FromCP(cp);
        ViscosityBounds.Any.Validate(result, nameof(result));
        return result;
    }

    /// <summary>
    /// Pore volumes injected to polymer breakthrough from retention and inaccessible pore volume.
    /// </summary>
    public static double RequiredSlugPoreVolumes(
        Porosity porosity,
        double inaccessiblePoreVolume,
        Density rockDensity,
        double langmuirA,
        double langmuirB,
        PolymerConcentration concentration)
    {
        return Retention.PolymerBreakthroughPoreVolumes(
            porosity,
            inaccessiblePoreVolume,
            rockDensity,
            langmuirA,
            langmuirB,
            concentration);
    }

    /// <summary>
    /// Welge oil recovery in pore volumes after injectedPoreVolumes with the supplied aqueous phase viscosity.
    /// </summary>
    public static double RecoveryPoreVolumes(
        double injectedPoreVolumes,
        Viscosity aqueousViscosity,
        Viscosity oilViscosity,
        CoreyWaterOil rock)
    {
        ArgumentNullException.ThrowIfNull(rock);
        PolymerBounds.PoreVolumes.Validate(injectedPoreVolumes, nameof(injectedPoreVolumes));
        ViscosityBounds.Any.Validate(aqueousViscosity, nameof(aqueousViscosity));
        ViscosityBounds.Any.Validate(oilViscosity, nameof(oilViscosity));

        return WelgeRecovery(
            injectedPoreVolumes,
            sw => FractionalFlow.WaterCut(sw, aqueousViscosity, oilViscosity, rock),
            rock.ConnateWater,
            1.0 - rock.ResidualOil);
    }

    /// <summary>
    /// Incremental recovery in pore volumes of polymer flood over water flood after the same injected PV.
    /// </summary>
    public static double IncrementalRecoveryPoreVolumes(
        double injectedPoreVolumes,
        Viscosity polymerViscosity,
        Viscosity waterViscosity,
        Viscosity oilViscosity,
        CoreyWaterOil rock)
    {
        // Both runs share injected volume, oil viscosity and rock, so the difference isolates the
        // aqueous viscosity. A negative difference is returned as is.
        var polymer = RecoveryPoreVolumes(injectedPoreVolumes, polymerViscosity, oilViscosity, rock);
        var water = RecoveryPoreVolumes(injectedPoreVolumes, waterViscosity, oilViscosity, rock);
        return polymer - water;
    }

    /// <summary>
    /// Calls WelgeTangent.Find with intercept -dEff and zero minimum chord, and keeps only the
    /// saturation and water cut. A non-finite slope or a non-positive water cut throws
    /// PhysicsConstraintException.
    /// </summary>
    private static (double FrontSaturation, double Fwf) TangentFromDelay<TCurve>(
        in TCurve fw,
        double swc,
        double swMax,
        double dEff)
        where TCurve : struct, IFractionalFlowCurve
    {
        var intercept = -dEff;
        var (swf, fwf, tangentSlope) = WelgeTangent.Find(in fw, swc, swMax, 400, intercept, minimumChordLength: 0.0);
        if (!double.IsFinite(tangentSlope) || fwf <= 0.0)
        {
            throw new PhysicsConstraintException("No polymer-front tangent with positive fractional flow.");
        }

        return (swf, fwf);
    }

    /// <summary>
    /// A sampled search rather than an exact root: it keeps the sample with the smallest |fw -
    /// vP(sw + dEff)|, so precision is one step of (right - swc)/400.
    /// </summary>
    private static (double SwOb, double FwOb) OilBankOnWaterCurve(
        Func<double, double> fwWater,
        double swc,
        double swP,
        double vP,
        double dEff)
    {
        var bestSw = swc;
        var bestFw = 0.0;
        var best = double.PositiveInfinity;
        // The small floor keeps the scan range non-empty when swP is at or below connate water.
        var right = Math.Max(swP, swc + 1e-6);
        for (var index = 1; index < SampleCount; index++)
        {
            var sw = swc + ((right - swc) * index) / (SampleCount - 1);
            var fw = fwWater(sw);
            var linear = vP * (sw + dEff);
            var error = Math.Abs(fw - linear);
            if (error < best)
            {
                best = error;
                bestSw = sw;
                bestFw = fw;
            }
        }

        // Reached when no error beat infinity, as with all-NaN water cuts. The fallback saturation
        // lies about midway toward swP, but bestFw stays 0, so ByPope1980 gets an infinite water
        // breakthrough and throws.
        if (bestSw <= swc)
        {
            bestSw = Math.Min(swP, swc + 0.5 * (swP - swc + 1e-6));
        }

        return (bestSw, bestFw);
    }

    /// <summary>
    /// Classic Welge front: passing dEff = -swc makes the intercept given to WelgeTangent.Find
    /// equal to connate water.
    /// </summary>
    internal static (double FrontSaturation, double Fwf) WelgeFront<TCurve>(
        in TCurve fw,
        double swc,
        double swMax)
        where TCurve : struct, IFractionalFlowCurve
    {
        return TangentFromDelay(fw, swc, swMax, -swc);
    }

    internal static double WelgeRecovery(double tD, Func<double, double> fw, double swc, double swMax)
    {
        if (tD <= 0.0)
        {
            return 0.0;
        }

        var curve = new FuncCurve(fw);
        var (swf, fwf) = WelgeFront(curve, swc, swMax);
        return WelgeRecovery(tD, fw, swc, swMax, swf, fwf);
    }

    internal static double WelgeRecovery(double tD, Func<double, double> fw, double swc, double swMax, double swf, double fwf)
    {
        if (tD <= 0.0 || fwf <= 0.0)
        {
            return 0.0;
        }

        // The front's breakthrough time is (swf - swc)/fwf. For example, swc 0.2, swf 0.6 and fwf
        // 0.8 give 0.5 PV. An injection of 0.3 PV then returns 0.3, because before breakthrough
        // each injected volume displaces an equal volume of oil.
        var breakthrough = (swf - swc) / fwf;
        if (tD <= breakthrough)
        {
            return tD;
        }

        // Takes the smallest sw + tD(1 - fw(sw)) over the front point and every sample above swf.
        var swAverage = swf + tD * (1.0 - fwf);
        for (var index = 1; index < SampleCount; index++)
        {
            var sw = swc + ((swMax - swc) * index) / (SampleCount - 1);
            if (sw <= swf)
            {
                continue;
            }

            swAverage = Math.Min(swAverage, sw + tD * (1.0 - fw(sw)));
        }

        // Recovery is average saturation minus connate water, clamped to the movable range [0,
        // swMax - swc].
        return Math.Clamp(swAverage - swc, 0.0, swMax - swc);
    }
}
