/*
 * Drives a column to convergence on a shared ColumnWorkspace, which every step reads and
 * overwrites. Solve seeds the workspace and then runs outer iterations. Each one refreshes the
 * model, resets temperatures to Tref on the first pass, and lets Meet run the inner strategies and
 * keep the result it accepts. Temperature, enthalpy, component and specification gaps are then
 * checked together. A widening temperature gap is damped, and a ColumnSolveException is thrown
 * once progress stalls or 100 outer iterations pass.
 */
using System;
using System.Collections.Generic;

namespace Mimebex.Engineering.Process.UnitOps;

/// <summary>
/// The outer loop behind <see cref="Column"/>: updates the column model, meets the inner strategies and
/// stops once the temperature, enthalpy, component and specification gaps are all within tolerance.
/// </summary>
internal static class ColumnSolve
{
    /// <summary>
    /// Compared with the value Meet returns. SpecTolerance bounds both the relative component
    /// closure and the relative specification gaps.
    /// </summary>
    private const double BubbleDefectTolerance = 1e-4;
    private const double SpecTolerance = 1e-4;

    private const double TemperatureTolerance = 5e-2;   // delta K
    private const double EnthalpyTolerance = 10;         // J/mol
    private const int MaximumOuters = 100;

    internal static void Solve(ColumnWorkspace w, UnitContext context, double feedTemperature)
    {
        w.Seed(feedTemperature);

        double gap = double.PositiveInfinity;
        var bestT = new double[w.N];
        var gaps = new List<double>(MaximumOuters);

        for (int outer = 0; outer < MaximumOuters; outer++)
        {
            context.Cancellation.ThrowIfCancellationRequested();

            ColumnModel.Update(w, context);
            if (outer == 0)
            {
                SnapToBubble(w);
            }

            // The snapshot is taken after the model update and any first-pass reset, so damping
            // pulls back toward the profile the meet started from.
            System.Array.Copy(w.T, bestT, w.N);

            double meet = Meet(w, context);

            w.Outers = outer + 1;
            w.Residual = ColumnModel.BubbleGap(w, context);
            w.EnthalpyResidual = ColumnModel.EnthalpyGap(w, context);
            double components = ComponentGap(w);

            // All five tests must pass together, so the workspace is left holding the converged
            // state and its outer count.
            if (w.Residual <= TemperatureTolerance && w.EnthalpyResidual <= EnthalpyTolerance
                && meet <= BubbleDefectTolerance && components <= SpecTolerance && SpecGap(w) <= SpecTolerance)
            {
                return;
            }

            // A step that widened the temperature gap is pulled halfway back to the temperatures before the meet.
            if (outer > 0 && w.Residual > gap)
            {
                for (int j = 0; j < w.N; j++)
                {
                    w.T[j] = 0.5 * (w.T[j] + bestT[j]);
                }
            }

            // Stores the residual measured before any damping, so the next comparison is against
            // the undamped value.
            gap = w.Residual;

            // Both parts are scaled so that 1 means at tolerance. For example, a 0.1 K residual
            // gives 2 and a 5 J/mol residual gives 0.5, so 2 is recorded.
            gaps.Add(Math.Max(       w.Residual / TemperatureTolerance, w.EnthalpyResidual / EnthalpyTolerance));

            if (StillApproaching(gaps))
            {
                continue;
            }

            break;
        }

        throw new ColumnSolveException(
            w.Name, ColumnNotConvergedReason.MaxIterations,
            $"{w.Name} did not converge in {w.Outers} outer iterations. " +
            $"The stage temperature gap is {w.Residual:G4} [deltaK], " +
            $"the enthalpy-model residual is {w.EnthalpyResidual:G4} J/mol, " +
            $"the component gap is {ComponentGap(w):G4} relative, " +
            $"and the inner residual is {w.NewtonResidual:G4}.");
    }

    /// <summary>
    /// Whether another iteration can still be worth running. True for the first 40 iterations, and after
    /// that while the latest gap is at most 98 percent of the gap five iterations earlier.
    /// </summary>
    private static bool StillApproaching(List<double> gap)
    {
        int last = gap.Count;
        if (last < 40)
        {
            return true;
        }

        // With 45 entries this compares gap[44] with 0.98 * gap[39]. For example, 1.0 against 1.01
        // fails, since 1.0 > 0.9898, and the loop stops.
        return gap[last - 1] <= .98 * gap[last - 1 - 5];
    }

    /// <summary>
    /// The largest relative mismatch between a component's feed and its product flows.
    /// </summary>
    internal static double ComponentGap(ColumnWorkspace w)
    {
        double gap = 0;
        int bottom = w.N - 1;
        for (int k = 0; k < w.C; k++)
        {
            // Product flow is bottoms times bottom-stage liquid plus distillate times top-stage
            // liquid with a total condenser, or top-stage vapour otherwise.
            double achieved = w.B * w.X[bottom][k] + (w.Total ? w.D * w.X[0][k] : w.D * w.Y[0][k]);
            // The floor avoids division by zero for a component absent from the feed. Its closure
            // then becomes the absolute flow times 1e12.
            double scale = Math.Max(Math.Abs(w.ComponentFeed[k]), 1e-12);
            double closure = Math.Abs(achieved - w.ComponentFeed[k]) / scale;
            if (closure > gap)
            {
                gap = closure;
            }
        }

        return gap;
    }

    private static void SnapToBubble(ColumnWorkspace w)
    {
        for (int j = 0; j < w.N; j++)
        {
            w.T[j] = w.Tref[j];
        }
    }

    private static double Meet(ColumnWorkspace w, UnitContext context)
    {
        if (w.NoReboiler)
        {
            // Without a reboiler only Newton is tried. The negated test also turns a NaN residual
            // into an infinite meet value.
            double direct = ColumnNewton.Solve(w, context);
            if (!(w.NewtonResidual <= 1e-10))
            {
                return double.PositiveInfinity;
            }

            return direct;
        }

        double field = 1;
        double[] bT = null, bL = null, bV = null;
        double[][] bX = null, bY = null;
        // The backups start as the current values. They are refreshed only if the inner solve
        // returns, because Newton then overwrites the workspace.
        double bD = w.D, bB = w.B, bR = w.R, bQc = w.Qc, bQr = w.Qr, bBoilup = w.Boilup;
        try
        {
            field = ColumnInner.Solve(w, context);
            bT = (double[])w.T.Clone();
            bL = (double[])w.L.Clone();
            bV = (double[])w.V.Clone();
            bX = CloneRows(w.X);
            bY = CloneRows(w.Y);
            bD = w.D;
            bB = w.B;
            bR = w.R;
            bQc = w.Qc;
            bQr = w.Qr;
            bBoilup = w.Boilup;
        }
        catch (ColumnSolveException e) when (e.Reason == ColumnNotConvergedReason.SpecInfeasible)
        {
            // Another strategy may still reach the specification.
        }

        double newton = ColumnNewton.Solve(w, context);
        // Newton's result is kept when it reaches 1e-10, or when the inner solve threw
        // SpecInfeasible and left nothing to restore. In that case Newton's value is returned even
        // if it did not converge.
        if (w.NewtonResidual <= 1e-10 || bT == null)
        {
            return newton;
        }

        // Restores the inner solution, discarding everything Newton wrote, and reports the inner
        // measure instead.
        System.Array.Copy(bT, w.T, w.N);
        System.Array.Copy(bL, w.L, w.N);
        System.Array.Copy(bV, w.V, w.N);
        CopyRows(bX, w.X);
        CopyRows(bY, w.Y);
        w.D = bD;
        w.B = bB;
        w.R = bR;
        w.Qc = bQc;
        w.Qr = bQr;
        w.Boilup = bBoilup;
        return field;
    }

    private static double SpecGap(ColumnWorkspace w)
    {
        double gap = 0;
        if (w.RefluxKnown && !w.NoCondenser)
        {
            gap = Math.Max(gap, Relative(w.R, w.RefluxSpec));
        }

        if (w.BoilupKnown)
        {
            gap = Math.Max(gap, Relative(w.Boilup, w.BoilupSpec));
        }

        if (w.DistillateKnown)
        {
            gap = Math.Max(gap, Relative(w.D, w.DistillateSpec));
        }

        if (w.BottomsKnown)
        {
            gap = Math.Max(gap, Relative(w.B, w.BottomsSpec));
        }

        if (w.NoReboiler)
        {
            // With no reboiler its duty Qr is treated as a target of zero and is measured against
            // the total feed enthalpy flow.
            gap = Math.Max(gap, Math.Abs(w.Qr) / FeedEnthalpyScale(w));
        }

        return gap;
    }

    /// <summary>
    /// Sum of Abs(feed enthalpy flows). The total gets a floor of one.
    /// </summary>
    internal static double FeedEnthalpyScale(ColumnWorkspace w)
    {
        double scale = 0;
        for (int i = 0; i < w.N; i++)
        {
            scale += Math.Abs(w.FeedEnthalpyFlow(i));
        }

        // The floor keeps a near-zero total from inflating the reboiler-duty ratio.
        return scale < 1 ? 1 : scale;
    }

    private static double Relative(double value, double spec)
    {
        // The floor avoids division by zero when a specification is zero.
        double scale = Math.Max(Math.Abs(spec), 1e-12);
        return Math.Abs(value - spec) / scale;
    }

    private static double[][] CloneRows(double[][] rows)
    {
        var copy = new double[rows.Length][];
        for (int j = 0; j < rows.Length; j++)
        {
            copy[j] = (double[])rows[j].Clone();
        }

        return copy;
    }

    private static void CopyRows(double[][] source, double[][] target)
    {
        for (int j = 0; j < source.Length; j++)
        {
            System.Array.Copy(source[j], target[j], source[j].Length);
        }
    }
}
