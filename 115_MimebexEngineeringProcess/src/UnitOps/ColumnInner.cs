using Mimebex.Engineering.Thermodynamics.Models;

namespace Mimebex.Engineering.Process.UnitOps;

/// <summary>
/// The inner loop of a column evaluation: flows, mesh, and a bubble-point temperature
/// correction per stage, repeated until every stage sits on its bubble curve at its own
/// pressure and composition.
/// </summary>
internal static class ColumnInner
{
    private const double BubbleTolerance = 1e-4;
    private const int NewtonSteps = 6;

    /// <summary>
    /// Iterates the inner solve to its tolerance or to thirty sweeps, and returns the residual
    /// of the last assessment.
    /// </summary>
    internal static double Solve(ColumnWorkspace w, UnitContext context)
    {
        // Overwritten on the first sweep, since the loop always runs at least once.
        double residual = double.MaxValue;

        for (int sweep = 0; sweep < 30; sweep++)
        {
            context.Cancellation.ThrowIfCancellationRequested();
            ColumnFlows.Apply(w);
            ColumnMesh.Solve(w);
            residual = Measure(w);

            // On the last sweep the loop stops before moving temperatures, so the returned
            // residual describes the state left in the workspace.
            if (residual <= BubbleTolerance || sweep == 29) break;
            Bubble(w);
        }

        return residual;
    }

    /// <summary>
    /// The largest bubble-point residual, |sum of K*x - 1|, over the stages.
    /// </summary>
    private static double Measure(ColumnWorkspace w)
    {
        double residual = 0d;

        for (int stage = 0; stage < w.N; stage++)
        {
            double sum = 0d;
            for (int i = 0; i < w.C; i++) sum += w.X[stage][i] * w.KValue(stage, i);
            double gap = Math.Abs(sum - 1d);
            if (gap > residual) residual = gap;
        }

        return residual;
    }

    // Newton steps on each stage's temperature towards its bubble point. Returns the largest
    // bubble-point residual left on a stage.
    private static double Bubble(ColumnWorkspace w)
    {
        double maxMove = 0d;

        for (int stage = 0; stage < w.N; stage++)
        {
            double largest = 0d;

            for (int step = 0; step < NewtonSteps; step++)
            {
                double temperature = w.T[stage];
                double square = temperature * temperature;

                double sum = 0d, derivative = 0d;
                for (int i = 0; i < w.C; i++)
                {
                    double term = w.X[stage][i] * w.KValue(stage, i);
                    sum += term;
                    // This treats ln K as linear in 1/T with slope Slope, so dK/dT = K * (-Slope /
                    // T^2). Slope is held negative, so the derivative is positive. Example: Slope
                    // -4000 at 400 K gives d ln K / dT = 0.025 per kelvin.
                    derivative += term * (-w.Slope[stage][i] / square);
                }

                double residual = sum - 1d;
                largest = Math.Abs(residual);
                if (largest <= BubbleTolerance || Math.Abs(derivative) < 1e-16) break;

                double shift = -residual / derivative;
                // One Newton step moves a stage at most 20 K, and the temperature stays within 80
                // to 700 K.
                if (shift > 20d) shift = 20d;
                if (shift < -20d) shift = -20d;

                double next = temperature + shift;
                if (next < 80d) next = 80d;
                if (next > 700d) next = 700d;
                // Once a bound holds the temperature, further steps would repeat the same move.
                if (next == temperature) break;
                w.T[stage] = next;
            }

            if (largest > maxMove) maxMove = largest;
        }

        return maxMove;
    }
}
