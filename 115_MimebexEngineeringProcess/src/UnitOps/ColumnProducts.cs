/*
 * Turns a solved column workspace into its product streams, heat duties and a report. It refuses
 * an open component balance, flashes the top product and the bottoms once each at their end
 * stage's T and P, and keeps only the wanted phase, checking its enthalpy against the stage
 * enthalpy. It spreads each component's leftover feed onto one product port, then builds the
 * streams from those closed flows. It derives the duties, rechecks the overall mass and energy
 * balance, and packs ports, stages and workspace figures into a ColumnReport. CloseProducts edits
 * the flow arrays in place, so the streams must be adopted only after it runs.
 */
using Mimebex.Engineering.Core;
using Mimebex.Engineering.Thermodynamics.Flash;
using Mimebex.Engineering.Thermodynamics.Models;

namespace Mimebex.Engineering.Process.UnitOps;

internal static class ColumnProducts
{
    internal static ColumnReport Build(
        ColumnWorkspace w, UnitContext context,
        IReadOnlyList<MaterialStream> feeds)
    {
        // 1. Refuse to build products while the component balance is still open.
        double worst = ColumnSolve.ComponentGap(w);
        // The worst relative component gap must be at most 1e-4; a gap of 2e-4 throws Stalled
        // before any flash is done.
        if (worst > 1e-4)
        {
            throw new ColumnSolveException(
                w.Name, ColumnNotConvergedReason.Stalled,
                $"{w.Name} component balance is still open by {worst:G4} relative. " +
                $"The temperature gap is {w.Residual:G4} [deltaK].");
        }

        // Stage 0 is the top and index N-1 (mesh) is the bottom stage.
        int mesh = w.N - 1;
        bool total = w.Total;
        // A total condenser yields a liquid distillate with the top liquid composition; otherwise
        // the top product is the overhead vapour with the top vapour composition, so `total` also
        // serves as the liquid flag below.
        double[] topComposition = total ? w.X[0] : w.Y[0];
        string topPort = total ? "distillate" : "overhead";

        // 2. One equilibrium flash per product, at the stage T and P, so the phase amounts are a real flash.
        Held topHeld = Product(w, context, topPort, 0, topComposition, w.D, total);
        // The bottoms is always taken as liquid at the last stage.
        Held bottomsHeld = Product(w, context, "bottoms", mesh, w.X[mesh], w.B, true);

        // names and present are parallel lists in port order, top first and bottoms last;
        // present[0] and present[^1] are read back after closure.
        var names = new List<string>();
        var present = new List<double[]>();
        var adopted = new List<MaterialStream>();

        // Present-port order: overhead or distillate, then bottoms.
        if (total)
        {
            names.Add("distillate"); present.Add(FlowsOf(topHeld));
        }
        else
        {
            names.Add("overhead"); present.Add(FlowsOf(topHeld));
        }

        names.Add("bottoms"); present.Add(FlowsOf(bottomsHeld));

        // 3. Close the component balance onto a port per component, after the flash, and never let a residual
        //    turn a product component negative.
        var feed = new double[w.C];
        Array.Copy(w.ComponentFeed, feed, w.C);

        // Alters the arrays in present in place, so from here they hold the closed flows, not rate
        // × composition.
        CloseProducts(w, names, present, feed);

        // 4. Build the streams from the closed flows; the unused top port gets a zero-flow stream.
        MaterialStream overhead, distillate, bottoms;

        if (total)
        {
            distillate = Adopt(w, topHeld, present[0], "distillate");
            bottoms = Adopt(w, bottomsHeld, present[^1], "bottoms");
            // The unused top port still gets a flashed stream at stage 0, built from the other top
            // composition but carrying zero flow.
            overhead = Zero(w, context, 0, w.Y[0], "overhead");
        }
        else
        {
            overhead = Adopt(w, topHeld, present[0], "overhead");
            bottoms = Adopt(w, bottomsHeld, present[^1], "bottoms");
            distillate = Zero(w, context, 0, w.X[0], "distillate");
        }

        // adopted is used only by the balance check, in the order overhead, distillate, bottoms.
        adopted.Add(overhead);
        adopted.Add(distillate);
        adopted.Add(bottoms);

        // 5. The duties, then the energy balance check.
        (double condenser, double reboiler) = Duties(w);

        ConfirmClosed(w, feeds, adopted, condenser, reboiler);

        // 6. Port feeds for the products and the duties.
        var ports = new PortFeed<MaterialStream>[]
        {
            new("overhead", [overhead]),
            new("distillate", [distillate]),
            new("bottoms", [bottoms]),
        };

        // With no reboiler there are no heat ports; with no condenser only the reboiler port;
        // otherwise condenser then reboiler.
        PortFeed<EnergyStream>[] heat =
            w.NoReboiler
                ? []
                : w.NoCondenser
                    ? [new("reboiler", [EnergyStream.OfMagnitude(EnergyKind.Heat, reboiler)])]
                    : [new("condenser", [EnergyStream.OfMagnitude(EnergyKind.Heat, condenser)]),
                        new("reboiler", [EnergyStream.OfMagnitude(EnergyKind.Heat, reboiler)])];

        var result = new UnitResult(ports, heat);

        ColumnStage[] stages = Stages(w);
        double condenserOut = condenser;
        // Duties returns 0 without a reboiler, but the report then carries the workspace value
        // w.Qr instead.
        double reboilerOut = w.NoReboiler ? w.Qr : reboiler;
        // Reflux ratio is reported as null when there is no condenser.
        double? reflux = w.NoCondenser ? null : w.R;

        return new ColumnReport(
            result, stages, condenserOut, reboilerOut, reflux, w.Boilup, w.D, w.B,
            w.Residual, w.EnthalpyResidual, w.Outers);
    }

    /// <summary>
    /// Returns the duties used for the heat ports and the energy check, or throws SpecInfeasible
    /// when they have the wrong sign.
    /// </summary>
    private static (double Condenser, double Reboiler) Duties(ColumnWorkspace w)
    {
        double condenser = w.NoCondenser ? 0.0 : w.Qc;
        double reboiler = w.Qr;

        // Without a reboiler both duties are zero, even if a condenser duty exists.
        if (w.NoReboiler)
        {
            return (0.0, 0.0);
        }

        // The negated comparisons also reject NaN; for example a reboiler of -500 W, or a
        // condenser of 0 W when a condenser exists, throws.
        if (!(reboiler > 0.0) || (!w.NoCondenser && !(condenser > 0.0)))
        {
            throw new ColumnSolveException(
                w.Name, ColumnNotConvergedReason.SpecInfeasible,
                $"{w.Name} stage balances need the condenser to add heat or the reboiler to remove it. " +
                $"Condenser {condenser:G6} W, reboiler {reboiler:G6} W.");
        }

        return (condenser, reboiler);
    }

    private static void ConfirmClosed(
        ColumnWorkspace w, IReadOnlyList<MaterialStream> feeds, IReadOnlyList<MaterialStream> products,
        double condenser, double reboiler)
    {
        // The reboiler duty is passed as heat entering and the condenser duty, when present, as
        // heat leaving.
        var resident = new List<EnergyStream> { EnergyStream.OfMagnitude(EnergyKind.Heat, reboiler) };
        var withdrawn = new List<EnergyStream>();

        if (!w.NoCondenser)
        {
            withdrawn.Add(EnergyStream.OfMagnitude(EnergyKind.Heat, condenser));
        }

        BalanceReport report = Balance.Check(feeds, products, resident, withdrawn);

        // For example, duties of 1e6 W and 1.2e6 W plus one feed of 100 mol/s at -2e5 J/mol give a
        // scale of 2.22e7 W and a floor of 0.222 W.
        double scale = Math.Abs(condenser) + Math.Abs(reboiler);

        foreach (MaterialStream feed in feeds)
        {
            scale += Math.Abs(feed.TotalMolarFlow * feed.Enthalpy);
        }

        double floor = 1.0e-8 * Math.Max(scale, 1.0);

        // Energy tolerance is relative to that scale, but mass tolerance is an absolute 1e-9; NaN
        // in either fails the check.
        if (!(Math.Abs(report.Energy) <= floor) || !(Math.Abs(report.Mass) <= 1.0e-9))
        {
            throw new ColumnSolveException(
                w.Name, ColumnNotConvergedReason.Stalled,
                $"{w.Name} energy balance is open by {report.Energy:G6} W. " +
                $"Condenser {condenser:G6} W, reboiler {reboiler:G6} W.");
        }
    }

    /// <summary>One held product stream: its flash, the zero phase skipped, the enthalpy bound to the stage.</summary>
    private static Held Product(
        ColumnWorkspace w, UnitContext context, string port, int stage, double[] composition,
        double rate, bool liquid)
    {
        PhaseEquilibrium equilibrium = FlashAt(w, context, port, stage, composition);

        var roles = new List<EquilibriumPhase>();

        // For a liquid product every liquid phase with a positive fraction is kept, so more than
        // one can be kept.
        if (liquid)
        {
            foreach (EquilibriumPhase phase in equilibrium.Phases)
            {
                if (phase.Kind == PhaseKind.Liquid && phase.Fraction > 0.0)
                {
                    roles.Add(phase);
                }
            }

            // When the flash at the stage T and P reports no liquid phase, keep the condensed phase
            // instead (PhaseRoles.Condensed).
            if (roles.Count == 0)
            {
                EquilibriumPhase? condensed = PhaseRoles.Condensed(equilibrium);

                if (condensed is not null)
                {
                    roles.Add(condensed);
                }
            }
        }
        else
        {
            foreach (EquilibriumPhase phase in equilibrium.Phases)
            {
                if (phase.Kind == PhaseKind.Vapor && phase.Fraction > 0.0)
                {
                    roles.Add(phase);
                }
            }
        }

        // No usable phase, including when PhaseRoles.Condensed finds nothing, throws Stalled.
        if (roles.Count == 0)
        {
            throw new ColumnSolveException(
                w.Name, ColumnNotConvergedReason.Stalled,
                $"{w.Name} product flash on port '{port}' has no {(liquid ? "liquid" : "vapour")} phase " +
                $"at {w.T[stage]:G6} K and {w.P[stage]:G6} Pa.");
        }

        double enthalpy = liquid ? w.LiquidEnthalpy(stage) : w.VaporEnthalpy(stage);
        // The kept phases must lie within 10 J/mol of the stage enthalpy, which is then used as
        // the stream enthalpy.
        double gap = Math.Abs(FlashedPhases.Enthalpy(roles) - enthalpy);

        if (!(gap <= 10.0))
        {
            throw new ColumnSolveException(
                w.Name, ColumnNotConvergedReason.Stalled,
                $"{w.Name} product on port '{port}' is {gap:G6} J/mol away from the stage enthalpy.");
        }

        var flows = new double[w.C];

        for (int i = 0; i < w.C; i++)
        {
            // For example, rate 5 mol/s and mole fraction 0.2 give 1.0 mol/s for that component.
            flows[i] = rate * composition[i];
        }

        return new Held(equilibrium, PhaseEquilibrium.FromPhases(equilibrium, roles), flows, enthalpy);
    }

    private static PhaseEquilibrium FlashAt(
        ColumnWorkspace w, UnitContext context, string port, int stage, double[] composition)
    {
        var spec = new FlashSpec.TP(w.T[stage], w.P[stage]);

        try
        {
            // A flash failure is rethrown as a Stalled column error, with the original exception
            // kept as the inner one.
            return UnitFlash.Once(w.Name, port, w.Package, spec, composition, context, port);
        }
        catch (UnitOperationException exception)
        {
            throw new ColumnSolveException(
                w.Name, ColumnNotConvergedReason.Stalled,
                $"{w.Name} product flash on port '{port}' did not converge at {w.T[stage]:G6} K " +
                $"and {w.P[stage]:G6} Pa.",
                exception);
        }
    }

    private static MaterialStream Adopt(
        ColumnWorkspace w, Held held, double[] flows, string port)
    {
        try
        {
            // The stream takes the kept phases, the closed flows passed in and the stage enthalpy,
            // at the flash's T and P.
            return MaterialStream.Adopt(
                w.Package, held.Subset, flows, held.Enthalpy,
                new FlashSpec.TP(held.Equilibrium.T, held.Equilibrium.P));
        }
        catch (Exception exception) when (exception is ArgumentException or InvalidOperationException)
        {
            throw new UnitOperationException(
                w.Name, port, $"{w.Name} could not build the outlet on port '{port}'. {exception.Message}",
                exception);
        }
    }

    private static MaterialStream Zero(
        ColumnWorkspace w, UnitContext context, int stage, double[] composition, string port)
    {
        PhaseEquilibrium equilibrium = FlashAt(w, context, port, stage, composition);
        var copy = new double[w.C];
        // The composition is copied so the stream holds its own array, separate from the workspace
        // rows.
        Array.Copy(composition, copy, w.C);

        return MaterialStream.AdoptZero(
            w.Package, equilibrium, copy, 0.0,
            new FlashSpec.TP(w.T[stage], w.P[stage]), w.T[stage], w.P[stage]);
    }

    /// <summary>
    /// Closes the component balance onto a port. Each component's missing amount — the overall feed minus the
    /// flows already placed on the ports — is added to the port that already carries the most of it, or to
    /// another port when that would drive the component negative; a closure that still goes negative throws.
    /// </summary>
    private static void CloseProducts(
        ColumnWorkspace w, IReadOnlyList<string> ports, IReadOnlyList<double[]> present, double[] feed)
    {
        for (int i = 0; i < feed.Length; i++)
        {
            double placed = 0.0;

            foreach (double[] flows in present)
            {
                placed += flows[i];
            }

            // For example, feed 10 with 6 placed on the top and 3.9 on the bottoms gives closing
            // 0.1, which goes to the top (6 > 3.9) to make 6.1.
            double closing = feed[i] - placed;
            int best = 0;

            for (int p = 1; p < present.Count; p++)
            {
                // Strictly greater, so a tie keeps the lower index, that is the top port.
                if (present[p][i] > present[best][i])
                {
                    best = p;
                }
            }

            double value = present[best][i] + closing;
            // Negative values down to -1e-14 × max(1, |feed|) count as rounding noise.
            double noise = -1.0e-14 * Math.Max(1.0, Math.Abs(feed[i]));

            // A product that would close negative is withdrawn onto a port that can take it, when one exists.
            if (value < 0.0 && present.Count > 1)
            {
                // The alternative starts as whichever of the first two ports isn't best and
                // becomes the largest carrier other than best.
                int alternative = best == 0 ? 1 : 0;

                for (int p = 0; p < present.Count; p++)
                {
                    if (present[p][i] > present[alternative][i] && p != best)
                    {
                        alternative = p;
                    }
                }

                // The switch happens only if the alternative stays above the noise floor;
                // otherwise the closure stays on best and the check below throws.
                if (present[alternative][i] + closing >= noise)
                {
                    best = alternative;
                }
            }

            present[best][i] += closing;

            // A result just below zero but within noise is clamped to exactly zero.
            if (present[best][i] < 0.0 && present[best][i] > noise)
            {
                present[best][i] = 0.0;
            }

            if (present[best][i] < 0.0)
            {
                throw new ColumnSolveException(
                    w.Name, ColumnNotConvergedReason.Stalled,
                    $"{w.Name} component balance on port '{ports[best]}' would drive component {i} negative " +
                    $"({present[best][i]:G6} mol/s).");
            }
        }
    }

    private static double[] FlowsOf(Held held)
    {
        // A copy, so closure edits to the present arrays never reach Held.Flows.
        var copy = new double[held.Flows.Length];
        Array.Copy(held.Flows, copy, copy.Length);
        return copy;
    }

    private static ColumnStage[] Stages(ColumnWorkspace w)
    {
        var stages = new ColumnStage[w.N];

        for (int s = 0; s < w.N; s++)
        {
            // Stages are numbered from 1 at the top.
            stages[s] = new ColumnStage(s + 1, w.T[s], w.P[s], w.L[s], w.V[s], w.X[s], w.Y[s]);
        }

        return stages;
    }

    /// <summary>
    /// Equilibrium is the full flash, Subset only the kept phases, Flows are rate × composition
    /// before closure, and Enthalpy is the stage-bound value.
    /// </summary>
    private sealed record Held(
        PhaseEquilibrium Equilibrium, PhaseEquilibrium Subset, double[] Flows, double Enthalpy);
}
