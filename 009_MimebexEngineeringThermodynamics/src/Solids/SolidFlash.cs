/*
 * Computes how much of one water-based solid forms from a feed at fixed temperature and pressure,
 * and optionally how much ice forms beside it. Flash first settles the fluid, either with a plain
 * two-phase Helmholtz flash or through SolidEquilibrium when an ice model was given, and turns to
 * SolveWithWaterSolid when that evaluation reports ice. Both paths search for the extent, the
 * moles of water bound in the solid, by bracketing and then a safeguarded false-position search on
 * a signed gap. Each gap value comes from a fixed-point loop (Trial or Chase) that re-flashes the
 * feed less the solid its own fluid implies. The ice path also solves an inner ice amount so the
 * fluid's water fugacity meets the ice value, and results give every amount as a fraction of the
 * feed, with a mass-balance residual.
 */
using System.Collections.Immutable;
using Mimebex.Engineering.Thermodynamics.Flash;
using Mimebex.Engineering.Thermodynamics.Helmholtz;
using Mimebex.Engineering.Thermodynamics.Models;

namespace Mimebex.Engineering.Thermodynamics.Solids;

/// <summary>Solid-liquid (-vapor) flash at fixed temperature and pressure.</summary>
public sealed class SolidFlash
{
    /// <summary>
    /// A root is accepted when the absolute signed gap falls below this, both at a bracket end and
    /// at an inner candidate.
    /// </summary>
    private const double GapTolerance = 1e-8;
    /// <summary>
    /// Used twice: as the max-norm inventory step below which a fixed point counts as converged,
    /// and as the slack allowed below zero before an inventory entry is treated as exhausted.
    /// </summary>
    private const double InventoryTolerance = 1e-12;
    private const int MaxInventoryIterations = 100;
    /// <summary>
    /// Also sets the failure budget of the extent searches: a search stops after
    /// MaxStalledIterations - 2 = 3 failed trials.
    /// </summary>
    private const int MaxStalledIterations = 5;
    private const int MaxBracketSteps = 40;
    private const int MaxSolveIterations = 100;
    private const int MaxWaterSolidIterations = 60;
    /// <summary>
    /// Refine stops after this many ice re-settle passes and then keeps the unrefined trial.
    /// </summary>
    private const int MaxSettlePasses = 8;
    /// <summary>
    /// Absolute change limit on the ice amount in Refine, and a width limit relative to the
    /// available water in IceAmount.
    /// </summary>
    private const double SettleTolerance = 1e-13;

    private readonly HelmholtzFlash _flash;
    private readonly ISolidPhaseModel _solid;
    /// <summary>
    /// Set only by the three-argument constructor; null otherwise.
    /// </summary>
    private readonly ISolidPhaseModel? _waterSolid;
    /// <summary>
    /// When present, Flash settles the fluid through it and can learn that water sits as ice; when
    /// null, the ice branch is never entered.
    /// </summary>
    private readonly SolidEquilibrium? _assembly;
    /// <summary>
    /// Position of water in the solid model's component list; every extent is measured in moles of
    /// this component.
    /// </summary>
    private readonly int _water;

    /// <summary>Creates a solid flash for Helmholtz model and one solid former.</summary>
    public SolidFlash(HelmholtzEoS eos, ISolidPhaseModel solid)
    {
        ArgumentNullException.ThrowIfNull(eos);
        ArgumentNullException.ThrowIfNull(solid);

        _flash = new HelmholtzFlash(eos, FlashOptions.TwoPhase);
        _solid = solid;
        // Throws ArgumentException when no component resolves to water, so a flash without water
        // cannot be built.
        _water = WaterIndex(solid.Components);
    }

    /// <summary>Creates a solid flash with ice allowed to form from water.</summary>
    public SolidFlash(HelmholtzEoS eos, ISolidPhaseModel solid, ISolidPhaseModel waterSolid)
    {
        ArgumentNullException.ThrowIfNull(eos);
        ArgumentNullException.ThrowIfNull(solid);
        ArgumentNullException.ThrowIfNull(waterSolid);

        _flash = new HelmholtzFlash(eos, FlashOptions.TwoPhase);
        _solid = solid;
        _waterSolid = waterSolid;
        _assembly = new SolidEquilibrium(eos, solid, waterSolid);
        _water = WaterIndex(solid.Components);
    }

    /// <summary>Computes solid-liquid equilibrium.</summary>
    public SolidFlashResult Flash(double T, double P, ReadOnlySpan<double> z)
    {
        if (!(T > 0) || !double.IsFinite(T))
        {
            throw new ArgumentOutOfRangeException(nameof(T), T, "Temperature must be positive and finite.");
        }

        if (!(P > 0) || !double.IsFinite(P))
        {
            throw new ArgumentOutOfRangeException(nameof(P), P, "Pressure must be positive and finite.");
        }

        if (z.Length != _solid.Components.Count)
        {
            throw new ArgumentException($"Composition has {z.Length} values for {_solid.Components.Count} components.", nameof(z));
        }

        // Copied to an array because the helpers below index the feed and pass it on as double[].
        double[] feed = z.ToArray();
        // A feed that the solid model says cannot form the solid returns at once, with no fluid
        // and NaN gap and residual.
        if (!_solid.CanForm(feed))
        {
            return new SolidFlashResult(SolidFlashStatus.NoFormer, T, P, null, null, 0, double.NaN, double.NaN);
        }

        PhaseEquilibrium fluid;
        var water = WaterPhase.Fluid;
        // With an ice model, the combined evaluation supplies both the fluid and whether water is
        // in fluid or ice form; an InvalidOperationException from it is reported as a fluid
        // failure.
        if (_assembly is not null)
        {
            try
            {
                var assembly = _assembly.Evaluate(T, P, feed);
                fluid = assembly.Fluid;
                water = assembly.Water ?? WaterPhase.Fluid;
            }
            catch (InvalidOperationException)
            {
                return new SolidFlashResult(SolidFlashStatus.FluidNotConverged, T, P, null, null, 0, double.NaN, double.NaN);
            }
        }
        else
        {
            try
            {
                fluid = _flash.Calculate(new FlashSpec.TP(T, P), feed);
            }
            catch (InvalidOperationException)
            {
                return new SolidFlashResult(SolidFlashStatus.FluidNotConverged, T, P, null, null, 0, double.NaN, double.NaN);
            }

            // Without the combined evaluation, an unconverged flash or a false first item from the
            // additional-phase stability check also ends as FluidNotConverged.
            if (!fluid.Converged || !_flash.CheckAdditionalPhaseStability(fluid, feed).Item1)
            {
                return new SolidFlashResult(SolidFlashStatus.FluidNotConverged, T, P, null, null, 0, double.NaN, double.NaN);
            }
        }

        // With ice present, the water fugacity is pinned by ice, so the solve moves to the path
        // that balances both solids.
        if (water == WaterPhase.Ice)
        {
            return SolveWithWaterSolid(T, P, feed, fluid);
        }

        // Zero extent with no seed gives all-zero ratios, so the inventory is the feed itself and
        // the trial returns the solid's water gap against the plain feed fluid.
        if (Trial(T, P, feed, 0, default, out AmountTrial zero) != TrialOutcome.Ok)
        {
            return new SolidFlashResult(SolidFlashStatus.FluidNotConverged, T, P, null, null, 0, double.NaN, double.NaN);
        }

        // A non-negative gap with nothing removed is taken as the solid not being favoured, so the
        // feed fluid is returned unchanged with zero solid.
        if (zero.Gap >= 0)
        {
            return new SolidFlashResult(
                SolidFlashStatus.NoSolidFormed,
                T,
                P,
                fluid,
                null,
                0,
                zero.Gap,
                MassBalance(feed, fluid, 0, null));
        }

        // The extent is moles of water in the solid, so it cannot go past the water in the feed; a
        // feed without water cannot reach a root.
        double available = feed[_water];
        if (!(available > 0))
        {
            return new SolidFlashResult(SolidFlashStatus.NotConverged, T, P, fluid, null, 0, zero.Gap, MassBalance(feed, fluid, 0, null));
        }

        // Upper limit on the extent from the zero-extent solid composition: the smaller of the
        // feed water and each guest's feed over its ratio to water. Example: ratio 0.5 for a guest
        // with feed 0.1 and water 0.8 gives min(0.8, 0.2) = 0.2, so the first probe is 0.1.
        double estimate = Estimate(feed, zero.Solid.Composition);
        double lower = 0;
        AmountTrial lowerTrial = zero;
        double upper = 0.5 * estimate;
        AmountTrial upperTrial = default;
        bool bracketed = false;
        for (int step = 0; step <= MaxBracketSteps; step++)
        {
            if (upper >= available)
            {
                break;
            }

            // Each probe is seeded from the last negative-gap composition. A failed or exhausted
            // trial becomes the positive side of the bracket, with a placeholder gap of 1 and no
            // fluid or solid.
            if (Trial(T, P, feed, upper, lowerTrial.Composition, out AmountTrial trial) != TrialOutcome.Ok)
            {
                upperTrial = new AmountTrial(null!, null!, 1, upper, lowerTrial.Composition);
                bracketed = true;
                break;
            }

            if (trial.Gap > 0)
            {
                upperTrial = trial;
                bracketed = true;
                break;
            }

            // The bracket moves up only while the gap stays negative, so lowerTrial keeps a
            // negative gap.
            lower = upper;
            lowerTrial = trial;
            // Doubles the step but never passes halfway to the available water. Example with 0.8
            // available: 0.1 goes to 0.2, while 0.6 goes to 0.7 rather than 1.2.
            upper = Math.Min(2 * upper, 0.5 * (upper + available));
        }

        if (!bracketed)
        {
            return new SolidFlashResult(SolidFlashStatus.NotConverged, T, P, fluid, null, 0, zero.Gap, MassBalance(feed, fluid, 0, null));
        }

        // A bracket end already within tolerance is taken directly; otherwise solved stays
        // default, and its zero Extent marks it unsolved.
        AmountTrial solved = Math.Abs(upperTrial.Gap) < GapTolerance ? upperTrial : default;
        bool rootFound = solved.Extent > 0;
        int degradedBisections = 0;
        for (int iteration = 0; !rootFound && iteration < MaxSolveIterations; iteration++)
        {
            double width = upperTrial.Extent - lower;
            // False-position point between the bracket ends. Example: lower 0.1 with gap -0.02 and
            // upper 0.3 with gap 0.06 give 0.1 + 0.02 * 0.2 / 0.08 = 0.15.
            double candidate = lower - lowerTrial.Gap * width / (upperTrial.Gap - lowerTrial.Gap);
            // Falls back to bisection when the point is non-finite or lies within 5% of the width
            // from either end, and on every fourth iteration, so a one-sided false-position stall
            // cannot stop the interval shrinking.
            if (!double.IsFinite(candidate) || candidate < lower + 0.05 * width || candidate > upperTrial.Extent - 0.05 * width || iteration % 4 == 3)
            {
                candidate = 0.5 * (lower + upperTrial.Extent);
            }
            // The trial is seeded with the solid composition of whichever end lies nearer the
            // candidate.
            AmountTrial guest = candidate - lower < upperTrial.Extent - candidate ? lowerTrial : upperTrial;

            if (Trial(T, P, feed, candidate, guest.Composition, out AmountTrial midpoint) != TrialOutcome.Ok)
            {
                // A failed candidate pulls the upper end down to it with the placeholder gap of 1,
                // so the next step searches below it; after three such failures the search ends
                // unsolved.
                upperTrial = new AmountTrial(null!, null!, 1, candidate, guest.Composition);
                if (++degradedBisections >= MaxStalledIterations - 2)
                {
                    break;
                }
                continue;
            }

            if (Math.Abs(midpoint.Gap) < GapTolerance)
            {
                solved = midpoint;
                rootFound = true;
                break;
            }

            // Replacing the end that has the same gap sign keeps the root inside the interval.
            if (midpoint.Gap < 0)
            {
                lower = candidate;
                lowerTrial = midpoint;
            }
            else
            {
                upperTrial = midpoint;
            }
        }

        if (!rootFound)
        {
            return new SolidFlashResult(SolidFlashStatus.NotConverged, T, P, fluid, null, 0, solved.Gap, MassBalance(feed, fluid, 0, null));
        }

        ImmutableArray<double> solid = solved.Solid.Composition;
        // Dividing the water extent by the solid's water fraction gives the solid amount per mole
        // of feed. Example: extent 0.17 with water fraction 0.85 gives 0.2 of solid, so the fluid
        // phase fractions are scaled by 0.8.
        double water_sf = solid[_water] > 0 ? solved.Extent / solid[_water] : 0;
        PhaseEquilibrium scaledFluid = Scaled(solved.Fluid, 1.0 - water_sf);
        double massBalance = MassBalance(feed, scaledFluid, water_sf, solid);
        return new SolidFlashResult(
            SolidFlashStatus.Converged,
            T,
            P,
            scaledFluid,
            solved.Solid,
            water_sf,
            solved.Gap,
            massBalance);
    }

    private SolidFlashResult SolveWithWaterSolid(double T, double P, double[] feed, PhaseEquilibrium feedFluid)
    {
        // One log-fugacity vector stands for the whole fluid, read from the vapor if any, else
        // from the liquid.
        double[] feedFugacities = LnFugacities(feedFluid, P);
        SolidPhase waterSolid;
        try
        {
            // The null-forgiving access rests on this path running only after the combined
            // evaluation reported ice, and that evaluation exists only when the ice model was
            // supplied.
            waterSolid = _waterSolid!.Evaluate(T, P, feedFugacities);
        }
        catch (InvalidOperationException)
        {
            // The water solid cannot be evaluated here; there is no fallback to a result
            // without ice.
            return new SolidFlashResult(
                SolidFlashStatus.WaterSolidNotSupported, T, P, feedFluid, null, 0, double.NaN, double.NaN);
        }
        // Water's log-fugacity shifted by the ice model's gap. The fluid's water must match this
        // value once ice is present, and the solid model is evaluated with water at this value.
        double lnIce = feedFugacities[_water] + waterSolid.ChemicalPotentialGaps[_water];

        // At zero extent the trial still settles an ice amount, so this tests whether the solid
        // forms on top of ice.
        if (IceTrial(T, P, feed, 0.0, default, lnIce, out IceAmountTrial zero) != TrialOutcome.Ok)
        {
            return new SolidFlashResult(SolidFlashStatus.FluidNotConverged, T, P, null, null, 0, double.NaN, double.NaN);
        }
        // No solid forms: the result is ice plus fluid, with the fluid scaled by one minus the ice
        // amount and the ice counted in the water balance.
        if (zero.Gap >= 0)
        {
            PhaseEquilibrium scaled = Scaled(zero.Fluid, 1.0 - zero.Ice);
            double residual = MassBalance(feed, scaled, 0.0, null, zero.Ice);
            return new SolidFlashResult(
                SolidFlashStatus.Converged, T, P, scaled, null, 0.0, zero.WaterGap, residual)
            {
                WaterSolidAmount = zero.Ice,
                WaterSolid = waterSolid,
            };
        }

        double available = feed[_water];
        if (!(available > 0))
        {
            return new SolidFlashResult(SolidFlashStatus.NotConverged, T, P, feedFluid, null, 0, zero.WaterGap, double.NaN);
        }

        // Bracketing follows the single-solid search, with one extra outcome: a guest component
        // running out stops the scan instead of closing the bracket.
        double estimate = Estimate(feed, zero.Solid.Composition);
        double lower = 0.0;
        IceAmountTrial lowerTrial = zero;
        double upper = 0.5 * estimate;
        IceAmountTrial upperTrial = default;
        bool bracketed = false;
        bool exhausted = false;
        for (int step = 0; step <= MaxBracketSteps; step++)
        {
            if (upper >= available)
            {
                break;
            }
            TrialOutcome outcome = IceTrial(
                T, P, feed, upper, lowerTrial.Composition, lnIce, out IceAmountTrial trial);
            if (outcome == TrialOutcome.GuestExhausted)
            {
                exhausted = true;
                break;
            }
            if (outcome != TrialOutcome.Ok)
            {
                // Failure placeholder: gap 1 on the positive side, zero ice, and the zero-extent
                // solid gap carried as WaterGap.
                upperTrial = new IceAmountTrial(null!, null!, 1.0, zero.WaterGap, upper, 0.0, lowerTrial.Composition);
                bracketed = true;
                break;
            }
            if (trial.Gap > 0)
            {
                upperTrial = trial;
                bracketed = true;
                break;
            }
            lower = upper;
            lowerTrial = trial;
            upper = Math.Min(2.0 * upper, 0.5 * (upper + available));
        }

        if (exhausted)
        {
            // The guest ran out while the solid still carried gap: the extent is capped by the
            // guest supply and reported as a Converged result with its mass-balance residual.
            IceAmountTrial? capped = CappedSolution(T, P, feed, lowerTrial, lnIce);
            // Null means no cap could be set from the last negative-gap composition; otherwise the
            // capped state is reported as Converged.
            return capped is null
                ? new SolidFlashResult(SolidFlashStatus.NotConverged, T, P, feedFluid, null, 0, zero.WaterGap, double.NaN)
                : Reported(T, P, feed, capped.Value, waterSolid);
        }

        if (!bracketed)
        {
            return new SolidFlashResult(SolidFlashStatus.NotConverged, T, P, feedFluid, null, 0, zero.WaterGap, double.NaN);
        }

        // Same safeguarded false-position search as in Flash, driven by the combined gap from
        // IceTrial.
        IceAmountTrial solved = Math.Abs(upperTrial.Gap) < GapTolerance ? upperTrial : default;
        bool rootFound = solved.Extent > 0;
        int degradedBisections = 0;
        for (int iteration = 0; !rootFound && iteration < MaxSolveIterations; iteration++)
        {
            double width = upperTrial.Extent - lower;
            double candidate = lower - lowerTrial.Gap * width / (upperTrial.Gap - lowerTrial.Gap);
            if (!double.IsFinite(candidate) || candidate < lower + 0.05 * width
                || candidate > upperTrial.Extent - 0.05 * width || iteration % 4 == 3)
            {
                candidate = 0.5 * (lower + upperTrial.Extent);
            }
            IceAmountTrial guest = candidate - lower < upperTrial.Extent - candidate ? lowerTrial : upperTrial;

            if (IceTrial(T, P, feed, candidate, guest.Composition, lnIce, out IceAmountTrial midpoint) != TrialOutcome.Ok)
            {
                upperTrial = new IceAmountTrial(
                    null!, null!, 1.0, zero.WaterGap, candidate, 0.0, guest.Composition);
                if (++degradedBisections >= MaxStalledIterations - 2)
                {
                    break;
                }
                continue;
            }
            if (Math.Abs(midpoint.Gap) < GapTolerance)
            {
                solved = midpoint;
                rootFound = true;
                break;
            }
            if (midpoint.Gap < 0)
            {
                lower = candidate;
                lowerTrial = midpoint;
            }
            else
            {
                upperTrial = midpoint;
            }
        }

        if (!rootFound)
        {
            return new SolidFlashResult(SolidFlashStatus.NotConverged, T, P, feedFluid, null, 0, zero.WaterGap, double.NaN);
        }

        // Only a trial that holds ice is re-settled, since Refine adjusts the ice amount at the
        // solved extent.
        IceAmountTrial snapped = solved.Ice > 0 ? Refine(T, P, feed, solved, lnIce) : solved;
        return Reported(T, P, feed, snapped, waterSolid);
    }

    /// <summary>
    /// Turns an ice trial into a result: the water extent becomes a solid amount, the fluid keeps
    /// the feed fraction left after solid and ice, and the residual counts both.
    /// </summary>
    private SolidFlashResult Reported(
        double T, double P, double[] feed, IceAmountTrial trial, SolidPhase waterSolid)
    {
        ImmutableArray<double> solid = trial.Solid.Composition;
        double extent = solid[_water] > 0 ? trial.Extent / solid[_water] : 0.0;
        // Example: extent 0.17 with water fraction 0.85 gives 0.2 of solid; with 0.3 of ice, the
        // fluid fractions are scaled by 0.5.
        PhaseEquilibrium scaled = Scaled(trial.Fluid, 1.0 - extent - trial.Ice);
        double residual = MassBalance(feed, scaled, extent, solid, trial.Ice);
        return new SolidFlashResult(
            SolidFlashStatus.Converged, T, P, scaled, trial.Solid, extent, trial.WaterGap, residual)
        {
            WaterSolidAmount = trial.Ice,
            WaterSolid = waterSolid,
        };
    }

    /// <summary>Finds the fluid and ice states when the guest composition is exhausted before
    /// the signed gap closes.</summary>
    private IceAmountTrial? CappedSolution(
        double T, double P, double[] feed, IceAmountTrial low, double lnIce)
    {
        // Raw solid mole fractions; each guest's ratio to water is formed inside the loops.
        ImmutableArray<double> ratios = low.Solid.Composition;
        double waterWeight = ratios[_water];
        if (!(waterWeight > 0))
        {
            return null;
        }
        // The cap is the water extent at which the scarcest guest is used up. Example: water
        // fraction 0.85 and guest fraction 0.15 give a ratio of 0.1765, so a guest feed of 0.05
        // caps the extent at 0.2833.
        double cap = double.PositiveInfinity;
        for (int i = 0; i < feed.Length; i++)
        {
            if (i == _water || feed[i] <= 0)
            {
                continue;
            }
            double ratio = ratios[i] / waterWeight;
            if (ratio > 0)
            {
                cap = Math.Min(cap, feed[i] / ratio);
            }
        }
        // No guest limits the extent, or the cap needs more water than the feed holds, so no
        // capped state exists.
        if (!double.IsFinite(cap) || !(cap > 0) || cap > feed[_water])
        {
            return null;
        }
        // Water is left out of the remainder because all water not in the solid is assigned to
        // ice; each guest keeps what the capped solid does not take, clipped at zero.
        double[] remainder = new double[feed.Length];
        bool hasDroplets = false;
        for (int i = 0; i < feed.Length; i++)
        {
            if (i == _water)
            {
                remainder[i] = 0.0;
                continue;
            }
            remainder[i] = feed[i] - cap * ratios[i] / waterWeight;
            if (remainder[i] < 0)
            {
                remainder[i] = 0.0;
            }
            else if (remainder[i] > 0)
            {
                hasDroplets = true;
            }
        }
        // Only leftover guests are flashed; with none, or if that flash fails, the last fluid is
        // kept with every phase fraction set to zero.
        PhaseEquilibrium fluid = hasDroplets ? Flash(T, P, remainder) ?? Scaled(low.Fluid, 0.0) : Scaled(low.Fluid, 0.0);
        // Continuing the example: feed water 0.95 less the 0.2833 in the solid leaves 0.6667 as
        // ice, and Reported then gives 0.3333 of solid and a fluid scale of zero.
        double residualWater = feed[_water] - cap;
        double[] fluidLn = LnFugacities(fluid, P);
        // Same signed gap as in IceTrial, taken with the fluid left after the cap.
        double gap = lnIce + low.Solid.ChemicalPotentialGaps[_water] - fluidLn[_water];
        return new IceAmountTrial(fluid, low.Solid, gap, low.Solid.ChemicalPotentialGaps[_water], cap, residualWater, ratios);
    }

    /// <summary>Re-evaluates the flash at the solved extent and re-settles the ice amount
    /// until it stops changing.</summary>
    private IceAmountTrial Refine(double T, double P, double[] feed, IceAmountTrial trial, double lnIce)
    {
        // The extent stays fixed; only the solid ratios and the ice amount move between passes.
        double extent = trial.Extent;
        double available = feed[_water] - extent;
        double ice = trial.Ice;
        double[] ratios = Ratios(trial.Composition);
        for (int pass = 0; pass < MaxSettlePasses; pass++)
        {
            double[] settled = (double[])ratios.Clone();
            // Each pass re-closes the inventory at the current ice amount, then re-solves the ice
            // for the ratios that came out; any failure keeps the incoming trial.
            if (Chase(T, P, feed, extent, ice, lnIce, ref settled, out PhaseEquilibrium fluid, out SolidPhase solid) != TrialOutcome.Ok)
            {
                return trial;
            }
            double next = IceAmount(T, P, feed, extent, settled, available, lnIce);
            double change = Math.Abs(next - ice);
            ice = next;
            ratios = settled;
            // Once the ice amount changes by no more than the settle tolerance, a new trial is
            // built from the last Chase fluid and solid; eight passes without settling return the
            // incoming trial.
            if (!(change > SettleTolerance))
            {
                double[] fluidLn = LnFugacities(fluid, P);
                double gap = lnIce + solid.ChemicalPotentialGaps[_water] - fluidLn[_water];
                return new IceAmountTrial(fluid, solid, gap, solid.ChemicalPotentialGaps[_water], extent, ice, solid.Composition);
            }
        }
        return trial;
    }

    /// <summary>Re-balances the fluid inventory and the solid until the composition closes
    /// at a fixed extent, ice amount and water fugacity. Each pass flashes the feed less the
    /// solid the previous fluid implied.</summary>
    private TrialOutcome Chase(
        double T,
        double P,
        double[] feed,
        double extent,
        double waterShare,
        double lnIce,
        ref double[] ratios,
        out PhaseEquilibrium fluid,
        out SolidPhase solid)
    {
        fluid = null!;
        solid = null!;

        // Starting inventory: water less the extent and the ice share, and each guest less the
        // extent times its ratio to water. A shortfall beyond the tolerance names which side ran
        // out.
        double[] inventory = new double[feed.Length];
        for (int i = 0; i < feed.Length; i++)
        {
            inventory[i] = i == _water ? feed[_water] - extent - waterShare : feed[i] - extent * ratios[i];
            if (inventory[i] < -InventoryTolerance)
            {
                return i == _water ? TrialOutcome.Exhausted : TrialOutcome.GuestExhausted;
            }
        }

        double bestResidual = double.PositiveInfinity;
        int stalled = 0;
        // A step that does not cut the best residual by at least 10% counts as stalled, and five
        // in a row fail the chase.
        const double contraction = 0.9;
        for (int iteration = 0; iteration < MaxInventoryIterations; iteration++)
        {
            try
            {
                fluid = _flash.Calculate(new FlashSpec.TP(T, P), inventory);
            }
            catch (InvalidOperationException)
            {
                return TrialOutcome.Failed;
            }

            if (!fluid.Converged)
            {
                return TrialOutcome.Failed;
            }

            // Cloned before the water entry is overwritten, so the solid is evaluated with water
            // at the ice value rather than at the fluid's own value.
            double[] fugacities = (double[])LnFugacities(fluid, P).Clone();
            fugacities[_water] = lnIce;
            solid = _solid.Evaluate(T, P, fugacities);

            double[] image = new double[feed.Length];
            double[] snapped = Ratios(solid.Composition);
            for (int i = 0; i < feed.Length; i++)
            {
                if (i == _water)
                {
                    // Water is fixed by the extent and ice share, not by the solid ratios.
                    image[i] = feed[_water] - extent - waterShare;
                    continue;
                }
                double removal = extent * snapped[i];
                double held = inventory[i] + removal;
                // Each guest's feed is scaled by the share the fluid keeps under the new ratios.
                // At the fixed point, inventory plus removal equals the feed, so the image equals
                // the inventory. Example: feed 0.1, inventory 0.08 and removal 0.03 give 0.0727,
                // moving toward 0.07.
                image[i] = held > 0 ? feed[i] * inventory[i] / held : feed[i];
            }

            double residual = 0.0;
            for (int i = 0; i < feed.Length; i++)
            {
                residual = Math.Max(residual, Math.Abs(image[i] - inventory[i]));
                if (image[i] < -InventoryTolerance)
                {
                    return i == _water ? TrialOutcome.Exhausted : TrialOutcome.GuestExhausted;
                }
            }
            inventory = image;
            ratios = snapped;
            if (residual <= InventoryTolerance)
            {
                break;
            }
            if (residual < bestResidual * contraction)
            {
                bestResidual = residual;
                stalled = 0;
            }
            else if (++stalled >= MaxStalledIterations)
            {
                return TrialOutcome.Failed;
            }
        }
        // Reached either on convergence or when the iteration limit runs out; ratios and the out
        // values hold the last pass.
        return TrialOutcome.Ok;
    }

    /// <summary>
    /// One evaluation of the combined gap at a fixed extent: settle the ratios without ice, solve
    /// the ice amount, re-flash, and measure the solid's gap with water pinned at the ice value.
    /// </summary>
    private TrialOutcome IceTrial(
        double T, double P, double[] feed, double extent, ImmutableArray<double>? seed, double lnIce, out IceAmountTrial trial)
    {
        trial = default;
        double[] ratios = Ratios(seed);

        // Chase of the composition with no ice in it…
        TrialOutcome outcome = Chase(T, P, feed, extent, 0.0, lnIce, ref ratios, out _, out _);
        if (outcome != TrialOutcome.Ok)
        {
            return outcome;
        }

        // …then the ice amount that holds the water fugacity to the ice value, and the
        // fluid re-flashed at the feed less that ice.
        double available = feed[_water] - extent;
        // Ice is solved with the ratios that Chase left in place.
        double ice = IceAmount(T, P, feed, extent, ratios, available, lnIce);

        double[] inventory = new double[feed.Length];
        for (int i = 0; i < feed.Length; i++)
        {
            inventory[i] = i == _water ? feed[_water] - extent - ice : feed[i] - extent * ratios[i];
        }
        PhaseEquilibrium? fluid = Flash(T, P, inventory);
        if (fluid is null)
        {
            return TrialOutcome.Failed;
        }
        double[] fluidLn = LnFugacities(fluid, P);

        double[] iceFugacities = (double[])fluidLn.Clone();
        iceFugacities[_water] = lnIce;
        SolidPhase solid = _solid.Evaluate(T, P, iceFugacities);
        // The gap adds the solid's own water gap to how far the ice value sits from the fluid's
        // water log-fugacity; the extent search drives this quantity to zero.
        double waterGap = lnIce + solid.ChemicalPotentialGaps[_water] - fluidLn[_water];
        trial = new IceAmountTrial(fluid, solid, waterGap, solid.ChemicalPotentialGaps[_water], extent, ice, solid.Composition);
        return TrialOutcome.Ok;
    }

    /// <summary>Brackets the ice amount at the fixed extent until the fluid's water fugacity
    /// equals the ice value. The tolerance is relative to the available water.</summary>
    private double IceAmount(
        double T, double P, double[] feed, double extent, double[] ratios, double available, double lnIce)
    {
        // With no water to freeze, there is no ice.
        if (!(available > 0))
        {
            return 0;
        }
        double low = 0.0;
        double residualLow = WaterResidual(T, P, feed, extent, ratios, low, lnIce);
        // Fluid water already at or below the ice value, or a failed flash giving negative
        // infinity, means no ice forms.
        if (!(residualLow > 0))
        {
            return 0;
        }
        double high = available;
        double residualHigh = WaterResidual(T, P, feed, extent, ratios, high, lnIce);
        // Still above the ice value with all available water frozen, so all of it is ice.
        if (residualHigh > 0)
        {
            return high;
        }
        for (int iteration = 0; iteration < MaxWaterSolidIterations; iteration++)
        {
            // Secant between the two bracket points, falling back to bisection when the
            // estimate leaves the interior.
            double candidate = low - residualLow * (high - low) / (residualHigh - residualLow);
            // A negative-infinity residual at the high end makes the secant point collapse onto
            // low, which triggers bisection.
            if (!double.IsFinite(candidate) || candidate <= low || candidate >= high)
            {
                candidate = 0.5 * (low + high);
            }
            double residual = WaterResidual(T, P, feed, extent, ratios, candidate, lnIce);
            // A positive residual means the fluid still holds too much water, so the root lies at
            // a larger ice amount.
            if (residual > 0)
            {
                low = candidate;
                residualLow = residual;
            }
            else
            {
                high = candidate;
                residualHigh = residual;
            }
            // The width tolerance scales with the available water; the midpoint of the final
            // bracket is returned.
            if (high - low <= SettleTolerance * available)
            {
                break;
            }
        }
        return 0.5 * (low + high);
    }

    /// <summary>Water residual at one ice amount: the fluid's water fugacity less the ice
    /// value, both in log space. Negative infinity marks an unsolvable fluid.</summary>
    private double WaterResidual(
        double T, double P, double[] feed, double extent, double[] ratios, double ice, double lnIce)
    {
        double[] inventory = new double[feed.Length];
        for (int i = 0; i < feed.Length; i++)
        {
            // Water loses both the solid extent and the ice; guests lose only the extent times
            // their ratio.
            inventory[i] = i == _water ? feed[i] - extent - ice : feed[i] - extent * ratios[i];
        }
        PhaseEquilibrium? fluid = Flash(T, P, inventory);
        if (fluid is null)
        {
            return double.NegativeInfinity;
        }
        double[] fugacities = LnFugacities(fluid, P);
        double fluidWater = fugacities[_water];
        // A non-finite water log-fugacity, as from a zero water fraction, is also marked negative
        // infinity.
        return double.IsFinite(fluidWater) ? fluidWater - lnIce : double.NegativeInfinity;
    }

    /// <summary>Flashes one inventory at the given T and P, or returns null when it does not
    /// converge.</summary>
    private PhaseEquilibrium? Flash(double T, double P, double[] inventory)
    {
        try
        {
            var result = _flash.Calculate(new FlashSpec.TP(T, P), inventory);
            return result.Converged ? result : null;
        }
        catch (InvalidOperationException)
        {
            return null;
        }
    }

    /// <summary>
    /// Settles the fluid inventory at a fixed water extent, with water at the fluid's own fugacity,
    /// and returns the solid's water gap; it never reports GuestExhausted.
    /// </summary>
    private TrialOutcome Trial(double T, double P, double[] feed, double extent, ImmutableArray<double>? seed, out AmountTrial trial)
    {
        trial = default;
        // Ratios come from the seed composition; a null seed gives zeros, so only water is removed
        // on the first pass.
        double[] ratios = Ratios(seed);

        double[] inventory = new double[feed.Length];
        for (int i = 0; i < feed.Length; i++)
        {
            inventory[i] = feed[i] - extent * ratios[i];
            if (inventory[i] < -InventoryTolerance)
            {
                return TrialOutcome.Exhausted;
            }
        }

        double lastGap = double.NaN;
        double bestResidual = double.PositiveInfinity;
        int stalled = 0;
        const double contraction = 0.9;

        for (int iteration = 0; iteration < MaxInventoryIterations; iteration++)
        {
            PhaseEquilibrium fluid;
            try
            {
                fluid = _flash.Calculate(new FlashSpec.TP(T, P), inventory);
            }
            catch (InvalidOperationException)
            {
                return TrialOutcome.Failed;
            }

            if (!fluid.Converged)
            {
                return TrialOutcome.Failed;
            }

            double[] fugacities = LnFugacities(fluid, P);
            var solid = _solid.Evaluate(T, P, fugacities);
            lastGap = solid.ChemicalPotentialGaps[_water];

            double[] image = new double[feed.Length];
            double[] snapped = Ratios(solid.Composition);
            for (int i = 0; i < feed.Length; i++)
            {
                if (i == _water)
                {
                    // Water is fixed at the feed less the extent, since the extent is counted in
                    // water.
                    image[i] = feed[i] - extent;
                    continue;
                }

                double removal = extent * snapped[i];
                double held = inventory[i] + removal;
                // Same feed-share update as in Chase, so the image equals the inventory at the
                // fixed point.
                image[i] = held > 0 ? feed[i] * inventory[i] / held : feed[i];
            }

            double residual = 0.0;
            for (int i = 0; i < feed.Length; i++)
            {
                residual = Math.Max(residual, Math.Abs(image[i] - inventory[i]));
                if (image[i] < -InventoryTolerance)
                {
                    return TrialOutcome.Exhausted;
                }
            }

            inventory = image;
            ratios = snapped;
            // Unlike Chase, this returns Ok only when the inventory step falls to the tolerance;
            // running out of iterations is Failed.
            if (residual <= InventoryTolerance)
            {
                trial = new AmountTrial(fluid, solid, lastGap, extent, solid.Composition);
                return TrialOutcome.Ok;
            }
            if (residual < bestResidual * contraction)
            {
                bestResidual = residual;
                stalled = 0;
            }
            else if (++stalled >= MaxStalledIterations)
            {
                return TrialOutcome.Failed;
            }
        }

        return TrialOutcome.Failed;
    }

    /// <summary>
    /// Divides a composition by its water entry, so water maps to 1. Example: (0.85, 0.15) gives
    /// (1, 0.1765). A null composition, or one without water, gives all zeros, so no guest is
    /// removed.
    /// </summary>
    private double[] Ratios(ImmutableArray<double>? composition)
    {
        double[] ratios = new double[_solid.Components.Count];
        if (composition is not { } value)
        {
            return ratios;
        }

        double water = value[_water];
        if (!(water > 0))
        {
            return ratios;
        }

        for (int i = 0; i < ratios.Length; i++)
        {
            ratios[i] = value[i] / water;
        }
        return ratios;
    }

    private static double[] LnFugacities(PhaseEquilibrium fluid, double P)
    {
        // One phase stands for the fluid: the vapor when its fraction is positive, else the
        // liquid.
        Mimebex.Engineering.Thermodynamics.Models.State sample = fluid.V > 0 ? fluid.Vapor : fluid.Liquid;
        double[] x = sample.Mixture.MoleFractionsArray;
        double[] ln = new double[x.Length];
        for (int i = 0; i < x.Length; i++)
        {
            // ln(x * phi * P) per component; absent components get negative infinity.
            ln[i] = x[i] > 0 ? Math.Log(x[i] * sample.FugacityCoefficients[i] * P) : double.NegativeInfinity;
        }
        return ln;
    }

    /// <summary>
    /// The largest water extent the guests can supply at this composition, capped by the feed
    /// water.
    /// </summary>
    private double Estimate(double[] feed, ImmutableArray<double> composition)
    {
        double denominator = feed[_water];
        double[] ratios = Ratios(composition);
        for (int i = 0; i < feed.Length; i++)
        {
            if (i == _water || ratios[i] <= 0)
            {
                continue;
            }

            denominator = Math.Min(denominator, feed[i] / ratios[i]);
        }
        return denominator;
    }

    private static PhaseEquilibrium Scaled(PhaseEquilibrium fluid, double scale)
    {
        // A scale of 1 returns the same instance.
        if (scale == 1.0)
        {
            return fluid;
        }

        var phases = new List<EquilibriumPhase>();
        foreach (EquilibriumPhase phase in fluid.Phases)
        {
            // Liquid entries other than the primary liquid are copied with scaled fractions; the
            // vapor, liquid and aqueous fractions are scaled and passed separately.
            if (phase.Kind == PhaseKind.Liquid && !ReferenceEquals(phase.State, fluid.Liquid))
            {
                phases.Add(new EquilibriumPhase(phase.State, phase.Fraction * scale, PhaseKind.Liquid));
            }
        }

        return new PhaseEquilibrium(
            fluid.T,
            fluid.P,
            fluid.Vapor,
            fluid.V * scale,
            fluid.Liquid,
            fluid.L * scale,
            fluid.Aqueous,
            fluid.W * scale,
            phases,
            fluid.K,
            fluid.Converged,
            fluid.Iterations,
            fluid.PhaseLimitReached);
    }

    /// <summary>
    /// The largest absolute component imbalance between the feed and the fluid phases plus solid
    /// plus ice.
    /// </summary>
    private double MassBalance(
        double[] feed, PhaseEquilibrium fluid, double amount, ImmutableArray<double>? composition, double waterAmount = 0)
    {
        double residual = 0;
        for (int i = 0; i < feed.Length; i++)
        {
            double fluidMoles = 0;
            foreach (EquilibriumPhase phase in fluid.Phases)
            {
                // Fluid moles of a component are summed over every listed phase as fraction times
                // mole fraction.
                fluidMoles += phase.Fraction * phase.State.Mixture.MoleFractionsArray[i];
            }
            // Solid moles are amount times solid mole fraction; waterAmount adds ice to water
            // only.
            double solidMoles = composition is null ? 0.0 : amount * composition.Value[i];
            if (i == _water)
            {
                solidMoles += waterAmount;
            }
            residual = Math.Max(residual, Math.Abs(feed[i] - fluidMoles - solidMoles));
        }
        return residual;
    }

    private static int WaterIndex(IReadOnlyList<Mimebex.Engineering.Thermodynamics.Models.Component> components)
    {
        for (int i = 0; i < components.Count; i++)
        {
            Mimebex.Engineering.Thermodynamics.Models.Component component = components[i];
            // Uses the canonical database name when the component resolves, otherwise its own
            // name; the match is an exact string comparison.
            string name = Mimebex.Engineering.Thermodynamics.Models.ComponentDatabase.TryGet(component.Name, out var resolved)
                ? resolved.Name
                : component.Name;
            if (name == "water")
            {
                return i;
            }
        }

        throw new ArgumentException("A solid flash needs water among the components.", nameof(components));
    }

    private enum TrialOutcome
    {
        Ok,
        /// <summary>Water fell below the inventory tolerance: no ice holds any extent.</summary>
        Exhausted,
        /// <summary>A non-water component fell below the tolerance: the guest composition
        /// cannot supply the extent.</summary>
        GuestExhausted,
        /// <summary>
        /// A flash threw or did not converge, or the inventory loop stopped making progress; Trial
        /// also returns it when its iterations run out.
        /// </summary>
        Failed,
    }

    /// <summary>
    /// Extent is moles of water in the solid, Composition seeds the next trial's ratios, and Gap is
    /// the solid's water chemical-potential gap.
    /// </summary>
    private readonly record struct AmountTrial(
        PhaseEquilibrium Fluid,
        SolidPhase Solid,
        double Gap,
        double Extent,
        ImmutableArray<double> Composition);

    /// <summary>
    /// Gap is the combined signed gap the extent search uses, WaterGap is the solid model's own
    /// water entry, and Ice is moles of water held as ice.
    /// </summary>
    private readonly record struct IceAmountTrial(
        PhaseEquilibrium Fluid,
        SolidPhase Solid,
        double Gap,
        double WaterGap,
        double Extent,
        double Ice,
        ImmutableArray<double> Composition);
}
