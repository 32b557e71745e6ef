/*
 * Solves a distillation column's inner model by damped Newton iteration. Each unknown (stage
 * temperatures, interior liquid flows, and reflux ratio or distillate rate when they are not
 * given) is paired with one residual: a liquid-ratio equation, a bubble point, a scaled stage
 * energy balance or a boilup ratio. Solve caches the slot and equation lists with their work
 * arrays on the workspace. Each iteration builds a finite-difference Jacobian, solves for a step,
 * caps and clamps it, then halves it until the max-norm residual falls. Every trial is written
 * into the shared workspace, so Write, Flows and Evaluate must run in that order before a residual
 * is read.
 */
namespace Mimebex.Engineering.Process.UnitOps;

using System.Collections.Generic;
using System.Runtime.CompilerServices;

internal static class ColumnNewton
{
    /// <summary>
    /// Caps outer Newton iterations; each one may also spend up to eight step halvings.
    /// </summary>
    private const int MaxSteps = 30;

    /// <summary>
    /// Max-norm residual target; when the final norm is above it, Solve returns that norm and skips
    /// Finish.
    /// </summary>
    internal const double Tolerance = 1e-10;

    /// <summary>
    /// One unknown: its kind and its stage; Index is 0 for the reflux and distillate slots.
    /// </summary>
    internal readonly record struct Slot(SlotKind Kind, int Index);

    /// <summary>
    /// One residual row and the stage it is evaluated on; the list order is the Jacobian row order.
    /// </summary>
    internal readonly record struct Equation(EquationKind Kind, int Stage);

    internal enum SlotKind
    {
        Temperature,
        Liquid,
        Distillate,
        Reflux
    }

    internal enum EquationKind
    {
        Ratio,
        Bubble,
        Energy,
        Boilup
    }

    /// <summary>
    /// Returns the final max-norm residual when it is above Tolerance; otherwise finishes the flows
    /// and returns the worst bubble-point defect. The workspace is left holding the best iterate,
    /// not the last trial.
    /// </summary>
    internal static double Solve(ColumnWorkspace w, UnitContext context)
    {
        // Built on the first call and reused, so later calls rely on the same specification flags
        // that shaped the slot and equation lists.
        Scratch scratch = w.Newton ?? (w.Newton = Build(w));
        List<Slot> slots = scratch.Slots;
        List<Equation> equations = scratch.Equations;
        int count = scratch.Count;
        double[] x = scratch.X, best = scratch.Best, residual = scratch.Residual;
        Read(w, slots, x);
        double scale = EnthalpyScale(w);
        Evaluate(w, equations, scale, residual);
        double norm = Norm(residual);
        // Best starts at the initial guess, so a search that never improves still ends on a
        // consistent point.
        Array.Copy(x, best, count);
        double bestNorm = norm;
        for (int iteration = 0; iteration < MaxSteps && norm > Tolerance; iteration++)
        {
            context.Cancellation.ThrowIfCancellationRequested();
            double[] jacobian = scratch.Jacobian;
            double[] delta = scratch.Delta;
            Jacobian(w, scratch, scale, x, residual);
            for (int i = 0; i < count; i++) delta[i] = -residual[i];
            // A failed linear solve ends the iteration; the best point so far is kept.
            if (!ColumnLinear.Solve(jacobian, delta, count)) break;
            // Limit scales every component by one factor, so the Newton direction is kept.
            Limit(w, slots, x, delta);
            bool accepted = false;
            double[] trial = scratch.Trial;
            // With at most eight tries, the smallest step tried is 1/128 of the capped step.
            for (int halves = 0; halves < 8; halves++)
            {
                for (int i = 0; i < count; i++) trial[i] = x[i] + delta[i];
                Project(w, slots, trial);
                Write(w, slots, trial);
                // A trial that breaks a stage flow is halved without evaluating the residual.
                if (!Flows(w)) { Halve(delta); continue; }
                Evaluate(w, equations, scale, residual);
                double candidate = Norm(residual);
                // Only a strict drop of the max norm is accepted.
                if (candidate < norm)
                {
                    Array.Copy(trial, x, count);
                    norm = candidate;
                    accepted = true;
                    if (candidate < bestNorm) { Array.Copy(trial, best, count); bestNorm = candidate; }
                    break;
                }
                Halve(delta);
            }
            // No halving helped, and another pass would start from the same x and rebuild the same
            // Jacobian, so stop.
            if (!accepted) break;
        }
        // The last rejected trial may still be in the workspace, so best is written back.
        Write(w, slots, best);
        if (!Flows(w)) throw new ColumnSolveException(w.Name, ColumnNotConvergedReason.SpecInfeasible, w.Name + " inner model could not keep every stage flow positive.");
        // Re-evaluating makes the mesh state and the stored residual match best rather than the
        // last trial.
        Evaluate(w, equations, scale, residual);
        norm = Norm(residual);
        w.NewtonResidual = norm;
        if (norm > Tolerance) return norm;
        ColumnFlows.Finish(w);
        return BubbleDefect(w);
    }

    private static Scratch Build(ColumnWorkspace w)
    {
        List<Slot> slots = Variables(w);
        List<Equation> equations = Equations(w);
        // Newton needs a square system. Example: ten stages, total condenser, known reflux and
        // boilup, neither product rate given: 10 temperatures + 8 liquids + distillate = 19
        // unknowns, and 9 ratio + 1 bubble + 8 energy + 1 boilup = 19 equations.
        if (slots.Count != equations.Count) throw new ColumnSolveException(w.Name, ColumnNotConvergedReason.Stalled, w.Name + " inner model has " + slots.Count + " unknowns and " + equations.Count + " equations.");
        return new Scratch(slots, equations);
    }

    private static List<Slot> Variables(ColumnWorkspace w)
    {
        // Slot order fixes the column order of x and the Jacobian: temperatures, liquids, reflux,
        // distillate.
        List<Slot> slots = new List<Slot>(w.N * 2);
        for (int i = 0; i < w.N; i++) slots.Add(new Slot(SlotKind.Temperature, i));
        // L[0] is an unknown only without a condenser; otherwise Flows derives it as R·D, and
        // L[N-1] is always set to B.
        for (int i = w.NoCondenser ? 0 : 1; i <= w.N - 2; i++) slots.Add(new Slot(SlotKind.Liquid, i));
        if (!w.RefluxKnown && !w.NoCondenser) slots.Add(new Slot(SlotKind.Reflux, 0));
        // Distillate is free only when neither product rate is given; Write then sets B to
        // TotalFeed − D.
        if (!w.DistillateKnown && !w.BottomsKnown) slots.Add(new Slot(SlotKind.Distillate, 0));
        return slots;
    }

    private static List<Equation> Equations(ColumnWorkspace w)
    {
        List<Equation> equations = new List<Equation>(w.N * 2);
        // With a total condenser, stage 0 gets a bubble-point row instead of a ratio row.
        for (int i = w.Total ? 1 : 0; i < w.N; i++) equations.Add(new Equation(EquationKind.Ratio, i));
        if (w.Total) equations.Add(new Equation(EquationKind.Bubble, 0));
        // Energy rows cover the same stages as the liquid unknowns.
        for (int i = w.NoCondenser ? 0 : 1; i <= w.N - 2; i++) equations.Add(new Equation(EquationKind.Energy, i));
        // Without a reboiler, the bottom stage's energy balance closes the system; with one, a
        // known boilup ratio adds the V/B row.
        if (w.NoReboiler) equations.Add(new Equation(EquationKind.Energy, w.N - 1));
        else if (w.BoilupKnown && !w.DistillateKnown && !w.BottomsKnown) equations.Add(new Equation(EquationKind.Boilup, w.N - 1));
        else if (w.BoilupKnown && (w.DistillateKnown || w.BottomsKnown)) equations.Add(new Equation(EquationKind.Boilup, w.N - 1));
        return equations;
    }

    private static void Evaluate(ColumnWorkspace w, List<Equation> equations, double scale, double[] residual)
    {
        // Recomputes the stage state from the current workspace values before any residual is
        // read.
        ColumnMesh.Solve(w);
        for (int row = 0; row < equations.Count; row++)
        {
            Equation equation = equations[row];
            // Energy rows are divided by the enthalpy scale, so they weigh about the same as the
            // dimensionless rows in the max norm.
            residual[row] = equation.Kind switch
            {
                EquationKind.Ratio => w.LiquidRatio[equation.Stage] - 1.0 - w.NegativeFraction[equation.Stage],
                EquationKind.Bubble => Bubble(w, equation.Stage),
                EquationKind.Energy => StageHeat(w, equation.Stage) / scale,
                _ => w.V[w.N - 1] / w.B - w.BoilupSpec
            };
        }
    }

    /// <summary>
    /// Forward differences, one column per unknown; the workspace is perturbed, evaluated and then
    /// restored to x.
    /// </summary>
    private static void Jacobian(ColumnWorkspace w, Scratch scratch, double scale, double[] x, double[] residual)
    {
        List<Slot> slots = scratch.Slots;
        List<Equation> equations = scratch.Equations;
        double[] perturbed = scratch.Perturbed;
        double[] shifted = scratch.Shifted;
        double[] jacobian = scratch.Jacobian;
        int count = scratch.Count;
        for (int column = 0; column < count; column++)
        {
            // Zeroed first, so a skipped perturbation leaves an all-zero column.
            for (int row = 0; row < count; row++) jacobian[row * count + column] = 0.0;
            double h = Step(w, slots[column], x[column]);
            Array.Copy(x, shifted, count);
            shifted[column] += h;
            Project(w, slots, shifted);
            // Divides by the change that survived Project, not by h.
            double applied = shifted[column] - x[column];
            // At an upper bound the forward step is clamped away, so a backward step is tried;
            // e.g. T = 700 plus 1e-3 projects back to 700 and is retried at 699.999.
            if (Math.Abs(applied) < 1e-14)
            {
                shifted[column] -= h;
                Project(w, slots, shifted);
                applied = shifted[column] - x[column];
            }
            Write(w, slots, shifted);
            if (!Flows(w) || Math.Abs(applied) <= 1e-14) continue;
            Evaluate(w, equations, scale, perturbed);
            for (int row = 0; row < count; row++)
                jacobian[row * count + column] = (perturbed[row] - residual[row]) / applied;
        }
        // Restores x and its derived flows; the mesh state from the last perturbation is not
        // re-solved here.
        Write(w, slots, x);
        Flows(w);
    }

    /// <summary>
    /// Derives the flows that are not unknowns from D, B, R and the liquids by stage material
    /// balances. It returns whether every stage keeps L &gt; 0 and V ≥ 0. Example: total condenser,
    /// R = 2, D = 10, no feed on stage 0 gives L[0] = 20, V[0] = 0, V[1] = 30.
    /// </summary>
    private static bool Flows(ColumnWorkspace w)
    {
        // The negated comparisons also reject NaN for D or B.
        if (!(w.D > 1e-8 * w.TotalFeed) || !(w.B > 1e-8 * w.TotalFeed)) return false;
        if (!w.NoCondenser) w.L[0] = w.R * w.D;
        w.L[w.N - 1] = w.B;
        w.V[0] = w.Total ? 0.0 : w.D;
        if (w.N > 1) w.V[1] = w.L[0] + w.D - w.FeedMoles[0];
        // Balance on stage i: vapor from below equals liquid and vapor leaving, minus liquid from
        // above, minus feed.
        for (int i = 1; i <= w.N - 2; i++) w.V[i + 1] = w.L[i] + w.V[i] - w.L[i - 1] - w.FeedMoles[i];
        for (int i = 0; i < w.N; i++)
            if (!(w.L[i] > 0.0) || !(w.V[i] >= 0.0)) return false;
        return true;
    }

    /// <summary>
    /// Enthalpy out minus enthalpy in, feed included; zero when the stage balances.
    /// </summary>
    private static double StageHeat(ColumnWorkspace w, int stage)
    {
        double liquidIn = stage == 0 ? 0.0 : w.L[stage - 1] * w.LiquidEnthalpy(stage - 1);
        double vaporIn = stage == w.N - 1 ? 0.0 : w.V[stage + 1] * w.VaporEnthalpy(stage + 1);
        double output = w.L[stage] * w.LiquidEnthalpy(stage) + w.V[stage] * w.VaporEnthalpy(stage);
        // A total condenser sends all of L[0] + D out as liquid.
        if (w.Total && stage == 0) output = (w.L[0] + w.D) * w.LiquidEnthalpy(0);
        return output - liquidIn - vaporIn - w.FeedEnthalpyFlow(stage);
    }

    /// <summary>
    /// Bubble-point residual Σ x·K − 1 on the stage's liquid.
    /// </summary>
    private static double Bubble(ColumnWorkspace w, int stage)
    {
        double sum = 0.0;
        for (int i = 0; i < w.C; i++) sum += w.X[stage][i] * w.KValue(stage, i);
        return sum - 1.0;
    }

    /// <summary>
    /// Largest absolute bubble residual; like Equations, it skips stage 0 with a total condenser.
    /// </summary>
    private static double BubbleDefect(ColumnWorkspace w)
    {
        double result = 0.0;
        for (int i = w.Total ? 1 : 0; i < w.N; i++)
        {
            double defect = Math.Abs(Bubble(w, i));
            if (defect > result) result = defect;
        }
        return result;
    }

    /// <summary>
    /// Sum of absolute feed enthalpy flows, floored at 1; e.g. feeds of −3e5 and 1e5 give 4e5.
    /// </summary>
    private static double EnthalpyScale(ColumnWorkspace w)
    {
        double feed = 0.0;
        for (int stage = 0; stage < w.N; stage++) feed += Math.Abs(w.FeedEnthalpyFlow(stage));
        return feed < 1.0 ? 1.0 : feed;
    }

    private static void Read(ColumnWorkspace w, List<Slot> slots, double[] x)
    {
        for (int i = 0; i < slots.Count; i++) x[i] = Value(w, slots[i]);
    }

    private static void Write(ColumnWorkspace w, List<Slot> slots, double[] x)
    {
        for (int i = 0; i < slots.Count; i++)
        {
            Slot slot = slots[i];
            switch (slot.Kind)
            {
                case SlotKind.Temperature: w.T[slot.Index] = x[i]; break;
                case SlotKind.Liquid: w.L[slot.Index] = x[i]; break;
                // Setting D also resets B, so D + B = TotalFeed holds.
                case SlotKind.Distillate: w.D = x[i]; w.B = w.TotalFeed - w.D; break;
                default: w.R = x[i]; break;
            }
        }
    }

    private static double Value(ColumnWorkspace w, Slot slot) => slot.Kind switch
    {
        SlotKind.Temperature => w.T[slot.Index],
        SlotKind.Liquid => w.L[slot.Index],
        SlotKind.Distillate => w.D,
        _ => w.R
    };

    /// <summary>
    /// Perturbation size per unknown kind; e.g. a liquid of 50 with TotalFeed 100 gets 1e-4·50 =
    /// 5e-3.
    /// </summary>
    private static double Step(ColumnWorkspace w, Slot slot, double value) => slot.Kind switch
    {
        SlotKind.Temperature => 1e-3,
        SlotKind.Liquid => 1e-4 * Math.Max(Math.Abs(value), 1e-4 * w.TotalFeed),
        SlotKind.Distillate => 1e-4 * w.TotalFeed,
        _ => 1e-4 * Math.Max(value, 0.1)
    };

    /// <summary>
    /// Caps each kind's change by shrinking the whole step; e.g. a temperature change of 30 against
    /// the limit of 15 halves every component.
    /// </summary>
    private static void Limit(ColumnWorkspace w, List<Slot> slots, double[] x, double[] delta)
    {
        double scale = 1.0;
        for (int i = 0; i < slots.Count; i++)
        {
            double limit = slots[i].Kind switch
            {
                SlotKind.Temperature => 15.0,
                SlotKind.Liquid => Math.Max(0.5 * Math.Abs(x[i]), 0.05 * w.TotalFeed),
                SlotKind.Distillate => 0.2 * w.TotalFeed,
                _ => 1.5
            };
            double size = Math.Abs(delta[i]);
            if (size > limit && size > 0.0) scale = Math.Min(scale, limit / size);
        }
        for (int i = 0; i < delta.Length; i++) delta[i] *= scale;
    }

    /// <summary>
    /// Clamps each unknown into its range: temperature 80–700, liquid ≥ 1e-8·TotalFeed, distillate
    /// 1e-4 to 0.9999 of TotalFeed, reflux 0.01–40.
    /// </summary>
    private static void Project(ColumnWorkspace w, List<Slot> slots, double[] x)
    {
        for (int i = 0; i < slots.Count; i++)
        {
            switch (slots[i].Kind)
            {
                case SlotKind.Temperature:
                    if (x[i] < 80.0) x[i] = 80.0;
                    if (x[i] > 700.0) x[i] = 700.0;
                    break;
                case SlotKind.Liquid:
                    double minLiquid = 1e-8 * w.TotalFeed;
                    if (x[i] < minLiquid) x[i] = minLiquid;
                    break;
                case SlotKind.Distillate:
                    double minD = 1e-4 * w.TotalFeed, maxD = 0.9999 * w.TotalFeed;
                    if (x[i] < minD) x[i] = minD;
                    if (x[i] > maxD) x[i] = maxD;
                    break;
                default:
                    if (x[i] < 0.01) x[i] = 0.01;
                    if (x[i] > 40.0) x[i] = 40.0;
                    break;
            }
        }
    }

    /// <summary>
    /// Infinity norm: the largest absolute component.
    /// </summary>
    private static double Norm(double[] residual)
    {
        double result = 0.0;
        foreach (double value in residual)
        {
            double size = Math.Abs(value);
            if (size > result) result = size;
        }
        return result;
    }

    private static void Halve(double[] delta)
    {
        for (int i = 0; i < delta.Length; i++) delta[i] *= 0.5;
    }

    /// <summary>
    /// Buffers sized once from the slot count and reused across calls; Jacobian is a row-major
    /// count×count matrix.
    /// </summary>
    internal sealed class Scratch(List<Slot> slots, List<Equation> equations)
    {
        internal List<Slot> Slots { get; } = slots;

        internal List<Equation> Equations { get; } = equations;

        internal int Count { get; } = slots.Count;

        internal double[] X { get; } = new double[slots.Count];

        internal double[] Best { get; } = new double[slots.Count];

        internal double[] Residual { get; } = new double[slots.Count];

        internal double[] Delta { get; } = new double[slots.Count];

        internal double[] Trial { get; } = new double[slots.Count];

        internal double[] Shifted { get; } = new double[slots.Count];

        internal double[] Perturbed { get; } = new double[slots.Count];

        internal double[] Jacobian { get; } = new double[slots.Count * slots.Count];
    }
}
