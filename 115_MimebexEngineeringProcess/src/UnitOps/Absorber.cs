using Mimebex.Engineering.Thermodynamics.Flash;
using Mimebex.Engineering.Thermodynamics.Models;

namespace Mimebex.Engineering.Process.UnitOps;

/// <summary>
/// An absorber: <b>gas in → gas out, liquid in → liquid out</b>, absorbed solute moving a stage at a time.
/// </summary>
/// <remarks>
/// <para>
/// It is a <see cref="Column"/> with no condenser and no reboiler, built on the same engine
/// (<see cref="ColumnWorkspace"/> · <see cref="ColumnSolve"/> · <see cref="ColumnProducts"/>). At each stage
/// <see cref="AbsorberModel"/> mixes the stage's liquid and vapour, flashes the mixture at the stage's
/// <b>TP</b> and again half a kelvin warmer, and takes the equilibrium constants and their slope from the two.
/// A stage that holds <b>one phase</b> before any stage has had an answer is an error — gas and liquid have nothing
/// to absorb between.
/// </para>
/// <para>
/// <b>The liquid feed enters the top stage and the gas the bottom one</b>: the <c>gas-out</c> leaves the top and the
/// <c>liquid-out</c> leaves the bottom.
/// </para>
/// </remarks>
public sealed class Absorber : IUnitOperation
{
    /// <summary>Port name of the single <see cref="MaterialFeed"/> into the bottom stage.</summary>
    public const string GasInletPort = "gas-in";

    /// <summary>Port name of the single <see cref="MaterialFeed"/> of absorbing liquid into the top stage.</summary>
    public const string LiquidInletPort = "liquid-in";

    /// <summary>Port name of the gas that leaves the top stage.</summary>
    public const string GasOutletPort = "gas-out";

    /// <summary>Port name of the liquid that leaves the bottom stage with the absorbed solute.</summary>
    public const string LiquidOutletPort = "liquid-out";

    /// <summary>
    /// Creates an absorber named <paramref name="name"/>, its stage count and pressures taken from
    /// <paramref name="spec"/>, with <see cref="LiquidInletPort"/> into the top stage and <see cref="GasInletPort"/>
    /// into the bottom.
    /// </summary>
    /// <exception cref="System.ArgumentException"><paramref name="name"/> is null, empty or whitespace.</exception>
    /// <exception cref="System.ArgumentNullException"><paramref name="spec"/> is null.</exception>
    public Absorber(string name, AbsorberSpec spec)
    {
        Name = SpecRules.UnitName(name);
        System.ArgumentNullException.ThrowIfNull(spec);

        Spec = spec;
        // Each port takes exactly one stream, which lets RunCore take element [0] on each.
        Inlets = [new Port(GasInletPort, PortKind.Material, PortCount.Exactly(1)), new Port(LiquidInletPort, PortKind.Material, PortCount.Exactly(1))];
        Outlets = [new Port(GasOutletPort, PortKind.Material, PortCount.Exactly(1)), new Port(LiquidOutletPort, PortKind.Material, PortCount.Exactly(1))];
    }

    /// <inheritdoc />
    public string Name { get; }

    /// <inheritdoc />
    public IReadOnlyList<Port> Inlets { get; }

    /// <inheritdoc />
    public IReadOnlyList<Port> Outlets { get; }

    /// <summary>Its shape.</summary>
    public AbsorberSpec Spec { get; }

    /// <summary>
    /// Explicit implementation so the public Run can return the narrower AbsorberReport.
    /// </summary>
    UnitResult IUnitOperation.Run(UnitInputs inlets, UnitContext context) => Run(inlets, context);

    /// <inheritdoc cref="Run(UnitInputs, UnitContext)" />
    public AbsorberReport Run(UnitInputs inlets, UnitContext context) =>
        UnitFailures.Call(Name, LiquidOutletPort, () => RunCore(inlets, context));

    private AbsorberReport RunCore(UnitInputs inlets, UnitContext context)
    {
        // Must come before the [0] lookups below.
        UnitFeeds.Require(Name, Inlets, inlets, context);
        MaterialStream gas = UnitFeeds.Material(inlets, GasInletPort)[0];
        MaterialStream liquid = UnitFeeds.Material(inlets, LiquidInletPort)[0];
        // The gas feed's package is the reference. The liquid must share the same instance, not
        // just an equal one, and carry one flow per component.
        IFluidPackage package = gas.Package;
        int components = package.Components.Count;
        if (!ReferenceEquals(liquid.Package, package) || liquid.MolarFlows.Count != components)
        {
            throw new UnitOperationException(Name, LiquidInletPort,
                Name + " inlets must share one fluid package and one component list.");
        }

        // Stage indices here are 0-based, with 0 the top and Spec.Stages - 1 the bottom. With one
        // stage, both feeds meet stage 0.
        ColumnWorkspace workspace = new(Name, Spec.Stages, Spec.TopPressure, Spec.BottomPressure, package, components);
        double heat = 0.0;
        double flow = 0.0;
        foreach ((MaterialStream stream, int index) in new (MaterialStream, int)[] { (liquid, 0), (gas, Spec.Stages - 1) })
        {
            // A zero-flow feed is neither added to the column nor weighted into the starting
            // temperature.
            if (ZeroFlow.Is(stream))
            {
                continue;
            }

            workspace.AddFeed(index, stream);
            // This is a flow-weighted temperature sum, not an enthalpy. Liquid at 300 K and 10
            // mol/s with gas at 350 K and 30 mol/s seeds (3000 + 10500) / 40 = 337.5 K.
            heat += stream.Temperature * stream.TotalMolarFlow;
            flow += stream.TotalMolarFlow;
        }

        // If both feeds are zero-flow, the seed falls back to the gas temperature.
        ColumnSolve.Solve(workspace, context, flow > 0.0 ? heat / flow : gas.Temperature);
        // Both feeds go to the products in the order liquid, gas, including any skipped above.
        ColumnReport split = ColumnProducts.Build(workspace, context, [liquid, gas]);

        // The column's overhead vapour becomes gas-out and its bottoms becomes liquid-out. No
        // energy stream is carried over.
        MaterialStream overhead = split.Outlet(Column.OverheadPort);
        MaterialStream bottoms = split.Outlet(Column.BottomsPort);
        UnitResult result = new(
            [new PortFeed<MaterialStream>(GasOutletPort, [overhead]), new PortFeed<MaterialStream>(LiquidOutletPort, [bottoms])],
            [],
            diagnostics: null);

        // The column's distillate rate, bottoms rate and reboiler duty are reported as GasRate,
        // LiquidRate and BottomStageHeat.
        return new AbsorberReport(
            result, split.Stages, split.DistillateRate, split.BottomsRate, split.ReboilerDuty,
            split.Residual, split.EnthalpyResidual, split.OuterIterations);
    }
}

/// <summary>The per-stage equilibrium refresh and convergence gap of an <see cref="Absorber"/>'s column solve.</summary>
internal static class AbsorberModel
{
    /// <summary>The gap reported when a stage's flash fails or does not split into two phases.</summary>
    private const double Unmatched = 1e6;

    /// <summary>
    /// Refreshes each stage's equilibrium constants and their temperature slope from two-phase flashes at the
    /// stage's temperature and half a kelvin above it.
    /// </summary>
    internal static void Update(ColumnWorkspace w, UnitContext context)
    {
        // Stages are refreshed top to bottom, with a cancellation check before each.
        for (int stage = 0; stage < w.N; stage++)
        {
            context.Cancellation.ThrowIfCancellationRequested();

            double[] z = Contents(w, stage);
            // A null spec means the memoised flash at the stage's current T and P. The warmer
            // flash is tried only when this one splits.
            PhaseEquilibrium? spread = TrySplit(w, stage, spec: null, z);
            PhaseEquilibrium? above = spread is null ? null : TrySplit(w, stage, new FlashSpec.TP(w.T[stage] + 0.5, w.P[stage]), z);
            if (spread is null || above is null)
            {
                // A positive Tref marks a stage that already holds constants from an earlier
                // two-phase answer. Only such a stage may keep them. Any other stage stops the
                // solve.
                if (w.Tref[stage] > 0.0)
                {
                    // no two-phase split at this stage's temperature or half a kelvin above it: keep the previous
                    // equilibrium constants and slope.
                    continue;
                }

                throw new ColumnSolveException(w.Name, ColumnNotConvergedReason.Stalled,
                    $"{w.Name} stage {stage + 1} holds one phase at {w.T[stage]:G6} K: no gas to absorb from or no liquid to absorb into.");
            }

            double[] K = ColumnModel.EquilibriumK(spread!, w.C);
            // Records the temperature the new constants belong to.
            w.Tref[stage] = spread!.T;
            for (int i = 0; i < w.C; i++)
            {
                // A non-positive, NaN or infinite K is replaced by 1e-8, so its logarithm stays
                // finite (about -18.42).
                w.LnK[stage][i] = Math.Log(K[i] > 0.0 && double.IsFinite(K[i]) ? K[i] : 1e-8);
            }

            // The slope comes from the pair of flashes 0.5 K apart.
            ColumnModel.ApplySlope(w, stage, spread, above!);
        }
    }

    /// <summary>
    /// The largest bubble-point mismatch over the stages, scaled by the slope of the equilibrium constants;
    /// <see cref="Unmatched"/> where a stage's flash fails or gives one phase.
    /// </summary>
    internal static double Gap(ColumnWorkspace w, UnitContext context)
    {
        // The result is the largest per-stage size, and 0 when there are no stages.
        double worst = 0.0;
        for (int stage = 0; stage < w.N; stage++)
        {
            context.Cancellation.ThrowIfCancellationRequested();

            double[] z = Contents(w, stage);
            PhaseEquilibrium equilibrium;
            try
            {
                equilibrium = Split(w, stage, z);
            }
            catch (Exception e) when (e is FlashSpecNotConvergedException or ArgumentException)
            {
                // The first stage that fails returns Unmatched at once; later stages are not
                // examined.
                return Unmatched;
            }

            if (!equilibrium.Converged || !PhaseRoles.HasVapourAndCondensed(equilibrium))
            {
                return Unmatched;
            }

            double[] K = ColumnModel.EquilibriumK(equilibrium, w.C);
            double saturation = 0.0;
            double mismatch = 0.0;
            // Holds T squared, the divisor of the slope term below.
            double threeT = w.T[stage] * w.T[stage];
            for (int i = 0; i < w.C; i++)
            {
                // Saturation uses K from the fresh flash, while the mismatch uses the stored
                // KValue and Slope.
                saturation += w.X[stage][i] * K[i];
                mismatch += w.X[stage][i] * w.KValue(stage, i) * (-w.Slope[stage][i] / threeT);
            }

            // Size is |(Σ x·K − 1) / mismatch|: Σ x·K = 1.02 with a mismatch of 0.004 gives 5. A
            // mismatch of at most 1e-16 counts as no slope and gives Unmatched.
            double size = Math.Abs(mismatch) > 1e-16 ? Math.Abs((saturation - 1.0) / mismatch) : Unmatched;
            // Catches NaN and infinities that get past the guard above.
            if (!double.IsFinite(size))
            {
                return Unmatched;
            }

            if (size > worst)
            {
                worst = size;
            }
        }

        return worst;
    }

    private static PhaseEquilibrium Split(ColumnWorkspace w, int stage, double[] z)
    {
        // One memo per stage, always for the unshifted TP flash with zero heat and no spec.
        ColumnWorkspace.StageFlashMemo.Question memo = w.Memos[stage].Split;
        double P = w.P[stage];
        if (memo.Answers(w.T[stage], P, third: 0.0, z, seed: null))
        {
            return memo.Answer;
        }

        // If Flash throws, Hold is never reached, so failures are not memoised.
        PhaseEquilibrium equilibrium = UnitFlash.Flash(w.Package, new FlashSpec.TP(w.T[stage], P), z);
        memo.Hold(w.T[stage], P, third: 0.0, z, seed: null, equilibrium);

        return equilibrium;
    }

    /// <summary>
    /// The stage's liquid and vapour mixed and normalised, or the column's overall feed composition where the stage
    /// holds nothing.
    /// </summary>
    private static double[] Contents(ColumnWorkspace w, int stage)
    {
        double[] z = new double[w.C];
        double held = 0.0;
        // Only the vapour composition is summed. NaN, zero or negative sums, and a stage with no
        // positive L + V, all fall back to the overall feed composition.
        for (int i = 0; i < w.C; i++)
        {
            held += w.Y[stage][i];
        }

        if (!(held > 0.0) || !(w.L[stage] + w.V[stage] > 0.0))
        {
            for (int i = 0; i < w.C; i++)
            {
                z[i] = w.ComponentFeed[i] / w.TotalFeed;
            }

            return z;
        }

        double sum = 0.0;
        for (int i = 0; i < w.C; i++)
        {
            // Mixes by flow. L = 3 with X = [0.2, 0.8] and V = 1 with Y = [0.6, 0.4] gives [1.2,
            // 2.8], which normalises to [0.3, 0.7].
            z[i] = w.L[stage] * w.X[stage][i] + w.V[stage] * w.Y[stage][i];
            sum += z[i];
        }

        for (int i = 0; i < w.C; i++)
        {
            z[i] /= sum;
        }

        return z;
    }

    /// <remarks>Flash failures and single-phase answers come back as null.</remarks>
    private static PhaseEquilibrium? TrySplit(ColumnWorkspace w, int stage, FlashSpec? spec, double[] z)
    {
        try
        {
            // An explicit spec bypasses the memo and flashes directly.
            PhaseEquilibrium answer = spec is null ? Split(w, stage, z) : UnitFlash.Flash(w.Package, spec, z);
            // An unconverged or single-phase answer is treated the same as a thrown failure.
            return answer.Converged && PhaseRoles.HasVapourAndCondensed(answer) ? answer : null;
        }
        catch (Exception e) when (e is FlashSpecNotConvergedException or ArgumentException)
        {
            return null;
        }
    }
}
