using System;
using Mimebex.Numerics.RootFinding;

namespace Mimebex.Engineering.VFP.Helpers;

/// <summary>
/// Thin wrapper over Solver.FixedPoint that returns a plain double. The error argument becomes the
/// solver tolerance.
/// </summary>
public static class MathHelpers
{
    /// <summary>
    /// Iteratively solves a fixed-point equation by repeatedly applying the functional relation.
    /// </summary>
    /// <param name="initial">The initial guess for the solution. This value is used as the starting point for the iteration.</param>
    /// <param name="improveFunc">A function that takes the current guess and returns a new guess. The function defines the iterative process to refine the solution.</param>
    /// <param name="error">The maximum allowable difference between successive guesses to determine convergence. Must be greater than zero.</param>
    /// <param name="maxIterations">The maximum number of iterations to attempt before stopping, even if convergence is not achieved. Must be greater than zero.</param>
    /// <returns>The value that satisfies the fixed-point equation within the specified error tolerance.</returns>
    /// <exception cref="InvalidOperationException">The iteration did not converge within the allowed number of iterations.</exception>
    public static double Convergence(
        double initial,
        Func<double, double> improveFunc,
        double error,
        int maxIterations = 100)
    {
        var result = Solver.FixedPoint(
            improveFunc,
            initial,
            new SolverOptions { Tolerance = error, MaxIterations = maxIterations });

        // The solver result is unwrapped here. Non-convergence surfaces as the documented
        // InvalidOperationException.
        return result.ValueOrThrow();
    }
}
