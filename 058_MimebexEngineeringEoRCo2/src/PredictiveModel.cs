/*
 * Estimates CO2 flood recovery with a layered-reservoir predictive model. ByCo2Pm checks its
 * inputs and resolves the WAG ratio. It combines Koval factors, then derives a Claridge-bounded
 * Koval factor and a heterogeneity factor from a layered breakthrough simulation. From those two
 * factors it builds displacement, areal and vertical efficiencies whose product is the recovery.
 * VerticalSweep runs the same layer model forward to a given injected volume instead, and both
 * simulations share LayerPermeabilities and one front-speed law.
 */
using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.Core.Validation;
using Mimebex.Numerics.Special;

namespace Mimebex.Engineering.EoR.Co2;

/// <summary>Flood timing: secondary starts at Soi, tertiary at Sorw.</summary>
public enum Co2FloodTiming
{
    /// <summary>
    /// Makes Soi the displaceable oil saturation in ByCo2Pm.
    /// </summary>
    Secondary,
    /// <summary>
    /// Makes Sorw the displaceable saturation instead, so h becomes (Sorw − Sorm)/Soi.
    /// </summary>
    Tertiary,
}

/// <summary>Continuous CO2 or water-alternating-gas injection.</summary>
public enum Co2InjectionProcess
{
    /// <summary>
    /// Requires a WAG ratio of exactly 0 and uses the Koval viscosity ratio in the layered
    /// breakthrough run.
    /// </summary>
    Continuous,
    /// <summary>
    /// Requires a positive WAG ratio, which dilutes the mobility ratios by 1/(1+R) and selects the
    /// WAG effective viscosity ratio for the layer run.
    /// </summary>
    Wag,
}

/// <summary>Green Ch. 3 CO2 PM estimators.</summary>
public static class PredictiveModel
{
    /// <summary>
    /// An odd count puts the middle layer at quantile p = (10 + 0.5)/21 = 0.5, so its permeability
    /// is exactly 1; both layer simulations use this count.
    /// </summary>
    private const int LayerCount = 21;

    /// <summary>
    /// LayeredPistonSweep uses this many equal steps, so its step grows with the injected volume: 2
    /// PV gives dt = 0.005 PV.
    /// </summary>
    private const int TimeSteps = 400;

    /// <summary>
    /// Vertical sweep efficiency Ev on cumulative injected PV.
    /// V = 0 keeps the homogeneous law Ev = min(1, PV);
    /// V &gt; 0 uses a layer-discretization piston model. The result is divided by the gravity modifier.
    /// </summary>
    public static double VerticalSweep(
        double dykstraParsons,
        double mobilityRatio,
        double injectedPoreVolumes,
        double gravityNumber = 0)
    {
        Co2Bounds.DykstraParsons.Validate(dykstraParsons);
        Co2Bounds.MobilityRatio.Validate(mobilityRatio);
        Co2Bounds.PoreVolumes.Validate(injectedPoreVolumes);
        Co2Bounds.GravityNumber.Validate(gravityNumber);

        // Zero injection gives no sweep and skips the layer model.
        if (injectedPoreVolumes <= 0)
        {
            return 0;
        }

        // A near-zero Vdp makes every layer's permeability about 1, so fronts all reach the outlet
        // at 1 PV; for example, 0.6 PV gives 0.6.
        double sweepAtPv = dykstraParsons <= 1e-12
            ? Math.Min(1.0, injectedPoreVolumes)
            : LayeredPistonSweep(dykstraParsons, mobilityRatio, injectedPoreVolumes);

        double modifier = KovalFactor.GravityModifier(gravityNumber);
        // Dividing by the gravity modifier can push the value out of range, so it is clamped to
        // [0, 1]; for example, 0.8 with modifier 1.25 gives 0.64.
        double ev = Math.Clamp(sweepAtPv / modifier, 0.0, 1.0);
        Co2Bounds.SweepEfficiency.Validate(ev, nameof(ev));

        return ev;
    }

    /// <summary>
    /// PM depletion forecast from the fluid viscosities, timing, injection process,
    /// Dykstra–Parsons heterogeneity, and the three saturation inputs ([Co2PmEstimate]).
    /// The mobility ratio is scaled by the WAG ratio (injection over displaced hydrocarbon:
    /// oil for secondary, residual oil after waterflood for tertiary);
    /// the Claridge breakthrough pore volumes bound the Koval factor;
    /// the layered breakthrough pore volumes give the heterogeneity factor Vp,
    /// clamped between the Koval factor and its upper bound.
    /// </summary>
    /// <param name="oilViscosity">μ_o, the hydrocarbon bank viscosity.</param>
    /// <param name="solventViscosity">μ_s, the CO2 / CO2-rich solvent viscosity (gas for CO2).</param>
    /// <param name="waterViscosity">μ_w, brine viscosity, water blend leg and WAG injectivity.</param>
    /// <param name="timing">Secondary (So_start = Soi) or tertiary (So_start = Sorw).</param>
    /// <param name="process">Continuous CO2 (R = 0) or WAG (blend ratio R).</param>
    /// <param name="wagRatio">WAG volume ratio R (water:gas); must be 0 for continuous.</param>
    /// <param name="dykstraParsons">Vertical heterogeneity Vdp, dimensionless.</param>
    /// <param name="initialOilSaturation">Soi, [dimensionless] initial oil saturation.</param>
    /// <param name="waterfloodResidualOilSaturation">Sorw, [dimensionless] post-waterflood residual oil.</param>
    /// <param name="miscibleResidualOilSaturation">Sorm, [dimensionless] miscible residual; default 0.</param>
    /// <param name="injectedPoreVolumes">Cumulative injected pore volumes PV_CO2.</param>
    /// <param name="injectivityRatio">
    /// Optional expert override / direct sensitivity input. When null, iR = μ_w / ((R+1)/(R/μ_w + 1/μ_s)).
    /// </param>
    /// <param name="gravityNumber">Optional Koval gravity number G (dimensionless).</param>
    /// <param name="utilization">
    /// Optional pattern inputs at reservoir conditions. When supplied, computes the
    /// utilization report from recovered oil and injected CO2.
    /// </param>
    public static Co2PmEstimate ByCo2Pm(
        Viscosity oilViscosity,
        Viscosity solventViscosity,
        Viscosity waterViscosity,
        double injectedPoreVolumes,
        Co2FloodTiming timing,
        Co2InjectionProcess process,
        double dykstraParsons,
        double initialOilSaturation,
        double waterfloodResidualOilSaturation,
        double miscibleResidualOilSaturation = 0,
        double wagRatio = 0,
        double gravityNumber = 0,
        double? injectivityRatio = null,
        Co2PmUtilizationInput? utilization = null)
    {
        // Undefined enum values would otherwise fall into the tertiary or WAG branches, because
        // later code tests only for Secondary and Continuous.
        if (!Enum.IsDefined(timing))
        {
            throw new ArgumentOutOfRangeException(nameof(timing), timing, "Unknown CO2 flood timing.");
        }

        if (!Enum.IsDefined(process))
        {
            throw new ArgumentOutOfRangeException(nameof(process), process, "Unknown CO2 injection process.");
        }

        ViscosityBounds.Oil.Validate(oilViscosity);
        ViscosityBounds.Any.Validate(solventViscosity);
        ViscosityBounds.Any.Validate(waterViscosity);
        Co2Bounds.PoreVolumes.Validate(injectedPoreVolumes);
        Co2Bounds.DykstraParsons.Validate(dykstraParsons);
        SaturationBounds.Oil.Validate(initialOilSaturation);
        SaturationBounds.Oil.Validate(waterfloodResidualOilSaturation);
        SaturationBounds.Oil.Validate(miscibleResidualOilSaturation);
        Co2Bounds.GravityNumber.Validate(gravityNumber);

        // Soi is the divisor of h below, so it must be positive.
        if (initialOilSaturation <= 0)
        {
            throw new ArgumentOutOfRangeException(
                nameof(initialOilSaturation),
                initialOilSaturation,
                "Initial oil saturation Soi must be greater than 0, [dimensionless].");
        }

        if (waterfloodResidualOilSaturation > initialOilSaturation)
        {
            throw new ArgumentOutOfRangeException(
                nameof(waterfloodResidualOilSaturation),
                waterfloodResidualOilSaturation,
                "Waterflood residual Sorw cannot exceed Soi, [dimensionless].");
        }

        // Sorm may still exceed Sorw in a tertiary flood; the Max in h turns that into zero
        // displaceable oil.
        if (miscibleResidualOilSaturation > initialOilSaturation)
        {
            throw new ArgumentOutOfRangeException(
                nameof(miscibleResidualOilSaturation),
                miscibleResidualOilSaturation,
                "Miscible residual Sorm cannot exceed Soi, [dimensionless].");
        }

        // r is 0 for continuous injection and the positive WAG ratio otherwise, and it dilutes
        // both mobility ratios below.
        double r = ResolveWagRatio(process, wagRatio);

        EffectiveKoval koval = KovalFactor.Combine(oilViscosity, solventViscosity, dykstraParsons, gravityNumber);

        double displaceableOilSaturation =
            timing == Co2FloodTiming.Secondary ? initialOilSaturation : waterfloodResidualOilSaturation;
        double arealAndVertical = Math.Max(0.0, displaceableOilSaturation - miscibleResidualOilSaturation);
        // h is the displaceable share of initial oil; for example, tertiary with Soi 0.6, Sorw 0.3
        // and Sorm 0.05 gives 0.25/0.6 ≈ 0.417.
        double h = arealAndVertical / initialOilSaturation;

        double mobilityUpper = Math.Max(1.0, koval.EffectiveViscosityRatio);
        // The effective ratio is floored at 1 and then pulled toward 1 by WAG dilution; for
        // example, 5 with R = 1 gives 1 + 4/2 = 3, while continuous keeps 5.
        double mobilityRef = 1.0 + (mobilityUpper - 1.0) / (1.0 + r);

        // The plain viscosity ratio gets the same dilution and is raised to the lower mobility
        // bound, so the validation below throws only for a value above the upper bound.
        double refinedMobilityAtBreakthrough = 1.0 + (koval.ViscosityRatio - 1.0) / (1.0 + r);
        if (refinedMobilityAtBreakthrough < Co2Bounds.MobilityRatio.Min)
        {
            refinedMobilityAtBreakthrough = Co2Bounds.MobilityRatio.Min;
        }

        Co2Bounds.MobilityRatio.Validate(refinedMobilityAtBreakthrough, "mUsed");

        // The reciprocal of the Claridge breakthrough pore volumes competes with the diluted
        // effective ratio, and the larger one becomes the Koval factor.
        double claridgePvAtBreakthrough = 1.0 / ArealSweep.ClaridgeBreakthroughPoreVolumes(refinedMobilityAtBreakthrough);
        double clarAtBreakthrough = Math.Max(mobilityRef, claridgePvAtBreakthrough);
        // Clamping keeps clarAtBreakthrough no higher than the Koval maximum, which the Math.Clamp
        // for vpCapped needs as its min ≤ max.
        clarAtBreakthrough = Math.Clamp(
            clarAtBreakthrough,
            Co2Bounds.KovalFactor.Min,
            Co2Bounds.KovalFactor.Max);

        double mobilityVert = process == Co2InjectionProcess.Continuous
            ? koval.ViscosityRatio
            : WagRatio.EffectiveViscosityRatio(oilViscosity, solventViscosity, waterViscosity, r);

        // Returns 1 for homogeneous layers and otherwise a positive breakthrough volume. Earlier
        // breakthrough raises Vp: clar 2 with breakthrough at 0.5 PV gives 4 before the cap, and
        // breakthrough later than 1 PV is lifted back to clar.
        double layeredEaAtBreakthrough = LayeredBreakthroughPoreVolumes(dykstraParsons, mobilityVert);
        double vpCapped = Math.Clamp(
            clarAtBreakthrough / layeredEaAtBreakthrough,
            clarAtBreakthrough,
            Co2Bounds.KovalFactor.Max);

        double gravityModifier = KovalFactor.GravityModifier(gravityNumber);

        double ed;
        double ea;
        double ev;
        double recovery;
        // Zero injection or no displaceable oil gives all-zero efficiencies, which the utilization
        // step below rejects.
        if (injectedPoreVolumes <= 0 || h <= 0)
        {
            ed = 0;
            ea = 0;
            ev = 0;
            recovery = 0;
        }
        else
        {
            // xd counts injection in displaceable-oil volumes; for example, 0.5 PV with h ≈ 0.417
            // gives xd ≈ 1.2.
            double xd = injectedPoreVolumes / h;

            // Ed is set to the displaceable fraction h itself.
            ed = h;
            // Gravity-scaled recovery with the heterogeneity factor, capped by the Koval-factor recovery.
            double faAtXdVp = 1.0 / gravityModifier * KovalFactor.RecoveryOfDisplaceable(vpCapped, gravityModifier * xd);
            // faCertain is the recovery with the Claridge-bounded factor alone, and capping the
            // heterogeneous estimate by it keeps Ev at most 1.
            double faCertain = KovalFactor.RecoveryOfDisplaceable(clarAtBreakthrough, xd);
            if (faAtXdVp > faCertain)
            {
                faAtXdVp = faCertain;
            }

            // Recovery reduces to h times the capped heterogeneous recovery whenever faCertain is
            // positive; for example, h 0.4, faCertain 0.8 and capped 0.6 give Ea 0.8, Ev 0.75 and
            // recovery 0.24.
            ea = faCertain;
            ev = faCertain <= 0
                ? 0.0
                : faAtXdVp / faCertain;
            recovery = ed * ea * ev;
        }

        // Checks run after the branch so results from both paths are validated before they are
        // stored.
        Co2Bounds.SweepEfficiency.Validate(ed, nameof(ed));
        Co2Bounds.ArealSweep.Validate(ea, nameof(ea));
        Co2Bounds.SweepEfficiency.Validate(ev, nameof(ev));
        Co2Bounds.SweepEfficiency.Validate(recovery, nameof(recovery));

        double ir;
        // A supplied ratio replaces the blend calculation but is still validated before its
        // reciprocal is taken.
        if (injectivityRatio is { } override_)
        {
            ir = override_;
        }
        else
        {
            ir = InjectivityFromBlend(waterViscosity, solventViscosity, r);
        }

        Co2Bounds.InjectivityRatio.Validate(ir, nameof(ir));
        double injectivityReciprocal = 1.0 / ir;

        UtilizationReport? util = null;
        if (utilization is not null)
        {
            // Asking for utilization with zero injection or no displaceable oil throws instead of
            // returning a null report.
            if (recovery <= 0)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(utilization),
                    recovery,
                    "Utilization handoff needs a positive recovered volume (Ed × Ea × Ev > 0).");
            }

            // Pattern receives the resolved r rather than the raw argument, so continuous
            // injection passes 0.
            util = Utilization.Pattern(
                utilization.ReservoirPressure,
                utilization.ReservoirTemperature,
                utilization.HydrocarbonPoreVolumeRb,
                injectedPoreVolumes,
                r,
                recovery,
                utilization.OriginalOilInPlaceStb);
        }

        return new Co2PmEstimate(
            timing,
            process,
            displaceableOilSaturation,
            ed,
            ea,
            ev,
            recovery,
            koval,
            r,
            ir,
            injectivityReciprocal,
            util);
    }

    /// <summary>
    /// Continuous injection must be given exactly 0, with no tolerance. WAG must pass the bound
    /// check and is then required to be strictly positive, whatever that bound admits.
    /// </summary>
    private static double ResolveWagRatio(Co2InjectionProcess process, double wagRatio)
    {
        if (process == Co2InjectionProcess.Continuous)
        {
            if (wagRatio != 0.0)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(wagRatio),
                    wagRatio,
                    "Continuous CO2 requires WAG ratio 0, [dimensionless].");
            }

            return 0.0;
        }

        Co2Bounds.WagRatio.Validate(wagRatio, nameof(wagRatio));
        if (wagRatio <= 0)
        {
            throw new ArgumentOutOfRangeException(
                nameof(wagRatio),
                wagRatio,
                "WAG process requires WAG ratio greater than 0, [dimensionless].");
        }

        return wagRatio;
    }

    /// <summary>
    /// Takes a harmonic mean of water and solvent viscosity over R + 1 volumes and returns water
    /// viscosity divided by it. For example, μw 0.5 and μs 0.05 cP give ir 10 at R = 0 and 5.5 at R
    /// = 1.
    /// </summary>
    private static double InjectivityFromBlend(Viscosity water, Viscosity solvent, double wagRatio)
    {
        double mu = (wagRatio + 1.0) / (wagRatio / water.CP + 1.0 / solvent.CP);

        return water.CP / mu;
    }

    /// <summary>
    /// Steps the layered front model in 5e-4 PV increments and returns the injected volume at which
    /// the first front reaches the outlet, interpolated within the step.
    /// </summary>
    private static double LayeredBreakthroughPoreVolumes(double dykstraParsons, double mobilityRatio)
    {
        // Homogeneous layers all break through together at 1 PV.
        if (dykstraParsons <= 1e-12)
        {
            return 1.0;
        }

        Co2Bounds.MobilityRatio.Validate(mobilityRatio, nameof(mobilityRatio));

        double[] k = LayerPermeabilities(dykstraParsons, LayerCount);
        double[] x = new double[LayerCount];
        double[] q = new double[LayerCount];
        const double stepPv = 5.0e-4;

        // If no layer breaks through before the pore-volume upper bound, that bound is returned.
        for (double pv = 0; pv < Co2Bounds.PoreVolumes.Max; pv += stepPv)
        {
            double sum = 0.0;
            for (int j = 0; j < LayerCount; j++)
            {
                double xj = Math.Clamp(x[j], 0.0, 1.0);
                // A layer's flow is its permeability over a resistance running from M when unswept
                // to 1 when fully swept; for example, k 2, M 4 and x 0.5 give 2/2.5 = 0.8.
                q[j] = k[j] / (xj + mobilityRatio * (1.0 - xj));
                sum += q[j];
            }

            if (sum <= 0)
            {
                // The 1e-6 floor matters because ByCo2Pm divides by the result.
                return Math.Max(pv, 1e-6);
            }

            // Finds the time left until the fastest open front reaches x = 1 at current rates.
            double dtBreakthrough = double.PositiveInfinity;
            for (int j = 0; j < LayerCount; j++)
            {
                if (x[j] >= 1.0)
                {
                    continue;
                }

                // Dividing by the total and multiplying by the layer count makes the mean front
                // speed over all layers 1 per PV.
                double dxdt = (q[j] / sum) * LayerCount;
                if (dxdt <= 0)
                {
                    continue;
                }

                double dt = (1.0 - x[j]) / dxdt;
                if (dt < dtBreakthrough)
                {
                    dtBreakthrough = dt;
                }
            }

            // Breakthrough inside this step returns the exact crossing volume rather than the step
            // end.
            if (dtBreakthrough <= stepPv)
            {
                return Math.Max(pv + dtBreakthrough, 1e-6);
            }

            // Otherwise every open front advances one step at rates frozen from the start of the
            // step.
            for (int j = 0; j < LayerCount; j++)
            {
                if (x[j] >= 1.0)
                {
                    continue;
                }

                double dxdt = (q[j] / sum) * LayerCount;
                x[j] += dxdt * stepPv;
            }
        }

        return Co2Bounds.PoreVolumes.Max;
    }

    /// <summary>
    /// Advances the same front model over TimeSteps equal steps up to the injected volume and
    /// returns the mean front position, which is the swept fraction of the layers.
    /// </summary>
    private static double LayeredPistonSweep(
        double v,
        double mobilityRatio,
        double injectedPoreVolumes)
    {
        double[] k = LayerPermeabilities(v, LayerCount);
        double[] x = new double[LayerCount];
        double[] q = new double[LayerCount];
        double dt = injectedPoreVolumes / TimeSteps;

        for (int step = 0; step < TimeSteps; step++)
        {
            double sum = 0.0;
            for (int j = 0; j < LayerCount; j++)
            {
                double xj = Math.Clamp(x[j], 0.0, 1.0);
                q[j] = k[j] / (xj + mobilityRatio * (1.0 - xj));
                sum += q[j];
            }

            if (sum <= 0)
            {
                break;
            }

            // Swept layers stop advancing but keep their flow in the total, so open layers slow as
            // more injection passes through swept ones.
            for (int j = 0; j < LayerCount; j++)
            {
                if (x[j] >= 1.0)
                {
                    continue;
                }

                double dxdt = (q[j] / sum) * LayerCount;
                // The cap keeps a fast layer from counting more than its full volume.
                x[j] = Math.Min(1.0, x[j] + dxdt * dt);
            }
        }

        // For example, 21 layers with 10 fully swept and 11 half swept give (10 + 5.5)/21 ≈ 0.738.
        double recovered = 0.0;
        for (int j = 0; j < LayerCount; j++)
        {
            recovered += Math.Clamp(x[j], 0.0, 1.0);
        }

        return recovered / LayerCount;
    }

    /// <summary>
    /// Builds n log-normal permeabilities with median 1 and log standard deviation −ln(1 − V),
    /// ascending with index. V = 0.5 gives σ ≈ 0.693; the first of 21 layers then has p ≈ 0.024, z
    /// ≈ −1.98 and k ≈ 0.25.
    /// </summary>
    private static double[] LayerPermeabilities(double v, int n)
    {
        double lnKOverMu = -Math.Log(1.0 - v);
        var permeabilities = new double[n];

        for (int i = 0; i < n; i++)
        {
            double p = (i + 0.5) / n;
            // Scaling erfinv(2p − 1) by √2 gives the standard normal quantile of p.
            double z = Math.Sqrt(2.0) * ErrorFunction.ErfInv(2.0 * p - 1.0);
            permeabilities[i] = Math.Exp(lnKOverMu * z);
        }

        return permeabilities;
    }
}
