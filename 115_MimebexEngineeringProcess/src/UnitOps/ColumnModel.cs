using Mimebex.Engineering.Thermodynamics.Flash;
using Mimebex.Engineering.Thermodynamics.Models;

namespace Mimebex.Engineering.Process.UnitOps;

/// <summary>
/// Model evaluation for the tray solve: the K-value and enthalpy references each stage's model
/// reads, and the two residuals the convergence path reads off the column — the bubble-point
/// gap in temperature and the enthalpy gap between the model and a rigorous flash.
/// </summary>
internal static class ColumnModel
{
    internal const double Incipient = 0d;

    // The slope probe's width: half a kelvin over the bubble point.
    internal const double Probe = 0.5;

    // A disagreement the package will not answer for at all, standing in for a gap it cannot
    // measure. Large, but finite, so a sum of residuals stays finite.
    private const double Unmatched = 1e6;

    internal static void Update(ColumnWorkspace w, UnitContext context)
    {
        // A column without a reboiler takes all of its model data from AbsorberModel.
        if (w.NoReboiler)
        {
            AbsorberModel.Update(w, context);
            return;
        }

        for (int stage = 0; stage < w.N; stage++)
        {
            context.Cancellation.ThrowIfCancellationRequested();

            // A vapour fraction of zero gives the bubble point of the stage liquid at the stage
            // pressure.
            var bubble = Flash(w, stage, new FlashSpec.PVF(w.P[stage], 0d), "bubble point");
            var k = ColumnModel.EquilibriumK(bubble, w.C);
            w.Tref[stage] = bubble.T;

            for (int i = 0; i < w.C; i++)
            {
                // A missing or non-finite K is replaced by 1e-8 so that its log stays finite.
                double kValue = k[i] > 0d && double.IsFinite(k[i]) ? k[i] : 1e-08;
                w.LnK[stage][i] = Math.Log(kValue);
            }

            // The slope of each phase's enthalpy with temperature, over a half kelvin above the
            // bubble point.
            var warmer = Flash(w, stage, new FlashSpec.TP(bubble.T + Probe, w.P[stage]), "slope");
            // This must come after LnK is written, because ApplySlope reads the bubble K-values
            // from it.
            ApplySlope(w, stage, bubble, warmer);
        }
    }

    internal static double BubbleGap(ColumnWorkspace w, UnitContext context)
    {
        if (w.NoReboiler) return AbsorberModel.Gap(w, context);

        double residual = 0d;

        for (int stage = 0; stage < w.N; stage++)
        {
            context.Cancellation.ThrowIfCancellationRequested();

            // The first stage whose flash fails ends the scan with Unmatched.
            if (!TryFlash(w, new FlashSpec.PVF(w.P[stage], 0d), w.X[stage], out var bubble, stage))
                return Unmatched;

            // The gap is measured in kelvin.
            double gap = Math.Abs(w.T[stage] - bubble.T);
            if (gap > residual) residual = gap;
        }

        return residual;
    }

    internal static double EnthalpyGap(ColumnWorkspace w, UnitContext context)
    {
        double residual = 0d;

        for (int stage = 0; stage < w.N; stage++)
        {
            context.Cancellation.ThrowIfCancellationRequested();

            // Only phases that carry flow are compared.
            if (w.L[stage] > 0d)
            {
                double gap = PhaseGap(w, stage, w.X[stage], PhaseKind.Liquid, w.LiquidEnthalpy(stage));
                if (gap > residual) residual = gap;
            }

            if (w.V[stage] > 0d)
            {
                double gap = PhaseGap(w, stage, w.Y[stage], PhaseKind.Vapor, w.VaporEnthalpy(stage));
                if (gap > residual) residual = gap;
            }
        }

        return residual;
    }

    internal static void ApplySlope(
        ColumnWorkspace w,
        int stage,
        PhaseEquilibrium bubble,
        PhaseEquilibrium warmer)
    {
        double bubbleLiquid = PhaseEnthalpy(bubble, PhaseKind.Liquid, bubble.Liquid.Enthalpy);

        // The vapour enthalpy of the bubble point if any K-value is away from one, the bubble
        // liquid's otherwise.
        double bubbleVapour = bubble.K.Any(k => Math.Abs(Math.Log(k)) > 0.001)
            ? bubble.Vapor.Enthalpy
            : bubbleLiquid;

        if (HasVapourAndLiquid(warmer))
        {
            double warmLiquid = PhaseEnthalpy(warmer, PhaseKind.Liquid, bubbleLiquid);
            double warmVapour = PhaseEnthalpy(warmer, PhaseKind.Vapor, bubbleVapour);
            var warmK = ColumnModel.EquilibriumK(warmer, w.C);

            // d ln K / d(1/T) from the temperature step. The solve wants dK/dT; dividing by the
            // square of T is the first-order conversion.
            double step = 1d / warmer.T - 1d / bubble.T;
            // With no usable step, Slope keeps the values from the previous update.
            if (Math.Abs(step) > 1e-12)
            {
                for (int i = 0; i < w.C; i++)
                {
                    double kWarm = warmK[i] > 0d && double.IsFinite(warmK[i]) ? warmK[i] : 1e-08;
                    double slope = Math.Log(kWarm / Math.Exp(w.LnK[stage][i])) / step;
                    // Held within [-20000, -50], so K always rises with temperature and Bubble's
                    // derivative keeps its sign.
                    if (slope > -50d) slope = -50d;
                    if (slope < -20000d) slope = -20000d;
                    w.Slope[stage][i] = slope;
                }
            }

            // The heat capacities are in J/mol per K, from the enthalpy change over the probe
            // width.
            w.CpL[stage] = ClampHeat(warmLiquid - bubbleLiquid);
            w.CpV[stage] = ClampHeat(warmVapour - bubbleVapour);

            // If the bubble point shows no gap between the phase enthalpies but the warm probe
            // does, the references come from the probe.
            if (bubbleVapour - bubbleLiquid < 100d
                && warmVapour - warmLiquid >= 100d)
            {
                bubbleLiquid = warmLiquid;
                bubbleVapour = warmVapour;
            }
        }
        else
        {
            // A single-phase probe gives the same heat capacity to both phases.
            double cp = ClampHeat(warmer.Enthalpy - bubbleLiquid);
            w.CpL[stage] = cp;
            w.CpV[stage] = cp;
        }

        // The 100 J/mol minimum matches the floor in ColumnFlows' Latent.
        if (bubbleVapour - bubbleLiquid < 100d)
            throw new ColumnSolveException(w.Name, ColumnNotConvergedReason.Stalled,
                $"{w.Name} stage {stage + 1} has no vapour enthalpy above the liquid. The gap is {bubbleVapour - bubbleLiquid:G6} J/mol.");

        w.HlRef[stage] = bubbleLiquid;
        w.HvRef[stage] = bubbleVapour;
    }

    private static double PhaseGap(
        ColumnWorkspace w,
        int stage,
        double[] composition,
        PhaseKind kind,
        double model)
    {
        if (!TryFlash(w, new FlashSpec.TP(w.T[stage], w.P[stage]), composition, out var equilibrium))
            return Unmatched;

        if (!TryPhaseEnthalpy(equilibrium, kind, out double rigorous))
            return Unmatched;

        double gap = Math.Abs(model - rigorous);

        // A NaN or infinite gap is reported as Unmatched, like a flash that finds no root.
        if (!double.IsFinite(gap))
            return Unmatched;

        return gap;
    }

    /// <summary>
    /// A flash that reports failure as what it is — a composition the package cannot find a
    /// root for — rather than an exception the convergence path would have to interpret.
    /// </summary>
    private static bool TryFlash(
        ColumnWorkspace w,
        FlashSpec spec,
        double[] composition,
        out PhaseEquilibrium equilibrium,
        int? stage = null)
    {
        try
        {
            equilibrium = stage is int staged
                ? StageFlash(w, staged, spec, composition)
                : UnitFlash.Flash(w.Package, spec, composition);
            // An unconverged flash still sets equilibrium but reports false.
            return equilibrium.Converged;
        }
        catch (FlashSpecNotConvergedException)
        {
            equilibrium = null!;
            return false;
        }
        catch (ArgumentException)
        {
            equilibrium = null!;
            return false;
        }
    }

    internal static double[] EquilibriumK(PhaseEquilibrium equilibrium, int components)
    {
        var result = new double[components];

        // A K array of the right length is taken as it is. Otherwise K is rebuilt from the phase
        // mole fractions.
        if (equilibrium.K.Length == components)
        {
            for (int i = 0; i < components; i++) result[i] = equilibrium.K[i];
            return result;
        }

        var liquid = PhaseRoles.CondensedState(equilibrium)?.Mixture.GetMoleFractions();
        var vapor = equilibrium.Vapor.Mixture.GetMoleFractions();
        for (int i = 0; i < components; i++)
            result[i] = liquid is not null && liquid[i] > 1e-14 ? vapor[i] / liquid[i] : 1d;

        return result;
    }

    private static double PhaseEnthalpy(PhaseEquilibrium equilibrium, PhaseKind kind, double missing)
        => TryPhaseEnthalpy(equilibrium, kind, out double enthalpy) ? enthalpy : missing;

    /// <summary>
    /// The enthalpy of the requested phase: the condensed phase for a liquid, otherwise the
    /// first phase of that kind with a positive fraction.
    /// </summary>
    private static bool TryPhaseEnthalpy(PhaseEquilibrium equilibrium, PhaseKind kind, out double enthalpy)
    {
        if (kind == PhaseKind.Liquid)
        {
            var condensed = PhaseRoles.Condensed(equilibrium);
            if (condensed is not null)
            {
                enthalpy = condensed.Enthalpy;
                return true;
            }
            enthalpy = 0d;
            return false;
        }

        foreach (var found in equilibrium.Phases)
            if (found.Kind == kind && found.Fraction > 0d)
            {
                enthalpy = found.Enthalpy;
                return true;
            }
        enthalpy = 0d;
        return false;
    }

    private static bool HasVapourAndLiquid(PhaseEquilibrium equilibrium)
        => PhaseRoles.HasVapourAndCondensed(equilibrium);

    private static PhaseEquilibrium Flash(ColumnWorkspace w, int stage, FlashSpec spec, string what)
    {
        try
        {
            var equilibrium = StageFlash(w, stage, spec, w.X[stage]);
            if (!equilibrium.Converged)
                throw new ColumnSolveException(w.Name, ColumnNotConvergedReason.Stalled,
                    $"{w.Name} {what} flash on stage {stage + 1} did not converge.");
            return equilibrium;
        }
        catch (ColumnSolveException)
        {
            throw;
        }
        catch (FlashSpecNotConvergedException thrown)
        {
            throw new ColumnSolveException(w.Name, ColumnNotConvergedReason.Stalled,
                $"{w.Name} {what} flash on stage {stage + 1} did not converge ({thrown.Spec}). {Describe(w, stage)}",
                thrown);
        }
        catch (ArgumentException thrown)
        {
            // A rejected composition counts as an infeasible specification, while non-convergence
            // counts as a stall.
            throw new ColumnSolveException(w.Name, ColumnNotConvergedReason.SpecInfeasible,
                $"{w.Name} {what} flash on stage {stage + 1} rejected the liquid.", thrown);
        }
    }

    /// <summary>
    /// The bubble flash through the stage's memo: where a sweep asks the stage a question the
    /// memo already holds the answer to, that answer is reused. Other flashes go straight to
    /// the package.
    /// </summary>
    private static PhaseEquilibrium StageFlash(
        ColumnWorkspace w,
        int stage,
        FlashSpec spec,
        double[] composition)
    {
        // Only the vapour-fraction flashes go through the memo.
        if (spec is not FlashSpec.PVF pvf)
            return UnitFlash.Flash(w.Package, spec, composition);

        var memo = w.Memos[stage].Bubble;
        double warmT = w.T[stage];
        // K-values are used as a warm start only once Tref has been set by a bubble flash.
        var warmK = w.Tref[stage] > 0d ? Enumerable.Range(0, w.C).Select(i => w.KValue(stage, i)).ToArray() : null;
        // The memo is matched on pressure, vapour fraction, temperature, composition and the
        // warm-start K-values.
        if (memo.Answers(pvf.P, pvf.Beta, warmT, composition, warmK))
            return memo.Answer;

        var equilibrium = w.SaturationPackage.FlashPVFNear(pvf.P, pvf.Beta, composition, warmT, warmK);
        memo.Hold(pvf.P, pvf.Beta, warmT, composition, warmK, equilibrium);
        return equilibrium;
    }

    private static string Describe(ColumnWorkspace w, int stage)
    {
        var builder = new System.Text.StringBuilder();
        builder.Append("T ").Append(w.T[stage].ToString("G6")).Append(" K, z");
        for (int i = 0; i < w.C; i++) builder.Append(' ').Append(w.X[stage][i].ToString("G6"));
        return builder.ToString();
    }

    private static double ClampHeat(double cpPerProbe)
    {
        // Example: 60 J/mol over the 0.5 K probe gives 120 J/mol/K. Results are held within 10 to
        // 400, and a non-finite result becomes 10.
        double heat = cpPerProbe / Probe;
        if (!double.IsFinite(heat) || heat < 10d) return 10d;
        if (heat > 400d) return 400d;
        return heat;
    }
}
