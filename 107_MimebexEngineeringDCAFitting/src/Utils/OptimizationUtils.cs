using Mimebex.Numerics.Optimization;

namespace Mimebex.Engineering.DCA.Fitting.Utils;

/// <summary>
/// Generic optimization helpers, including simple box-penalty utilities for bounded Nelder-Mead usage.
/// </summary>
public static class OptimizationUtils
{
 /// <summary>
 /// Default settings for the Nelder-Mead simplex minimizer.
 /// </summary>
 public static class NelderMeadSimplexOptions
 {
  /// <summary>
  /// Default maximum iterations for Nelder-Mead.
  /// </summary>
  public static int MaxIterations { get; } = 1000;

  /// <summary>
  /// Default convergence tolerance for Nelder-Mead.
  /// </summary>
  public static double ConvergenceTolerance { get; } = 1e-8;
 }

 /// <summary>
 /// Create a penalized objective function that adds a quadratic penalty when parameters fall outside the specified bounds.
 /// This is a simple way to enforce box constraints with Nelder-Mead simplex method.
 /// </summary>
 /// <param name="objective">The original objective function to minimize.</param>
 /// <param name="lowerBounds">Lower bounds for each parameter. If a parameter is less than its corresponding lower bound, a penalty is applied. Set to double.NegativeInfinity for no lower bound.</param>
 /// <param name="upperBounds">Upper bounds for each parameter. If a parameter is greater than its corresponding upper bound, a penalty is applied. Set to double.PositiveInfinity for no upper bound.</param>
 /// <returns>A penalized objective function that adds a quadratic penalty when parameters are out of bounds.</returns>
 public static Func<double[], double> WithBoxPenalty(Func<double[], double> objective, double[] lowerBounds, double[] upperBounds)
 {
  // The objective always sees the clamped point, so it is never evaluated outside the bounds. Only
  // the penalty below depends on how far x went out. Bound arrays must be at least as long as x.
  return (double[] x) =>
  {
   // clamp values into allowable bounds
   double[] xb = MathUtil.ClampArray(x, lowerBounds, upperBounds);
   double raw = objective(xb);
   // penalty factor from deviation beyond bounds
   double penalty = 0.0;
   // Each parameter adds the squared distance to the bound it crossed. Parameters inside the box
   // add nothing.
   for (int i = 0; i < x.Length; i++)
   {
    if (x[i] < lowerBounds[i])
    {
     double d = lowerBounds[i] - x[i];
     penalty += d * d;
    }
    else if (x[i] > upperBounds[i])
    {
     double d = x[i] - upperBounds[i];
     penalty += d * d;
    }
   }
   // The penalty grows with |raw| + 1, so it outweighs the objective at any scale. Example: raw =
   // 200 and one parameter 0.01 below its bound gives 200 + 201 * 1e6 * 1e-4 = 20300.
   if (penalty > 0)
   {
    // scale penalty relative to magnitude of raw for stability
    double scale = Math.Abs(raw) + 1.0;
    return raw + scale * 1e6 * penalty;
   }

   return raw;
  };
 }

 /// <summary>
 /// Create a penalized objective function that adds both a within-box penalty and a quadratic penalty when parameters fall outside the specified bounds.
 /// This is a simple way to enforce box constraints with Nelder-Mead simplex method.
 /// </summary>
 /// <param name="objective">The original objective function to minimize.</param>
 /// <param name="lowerBounds">The lower bounds for the parameters. The length of this array determines the number of parameters.</param>
 /// <param name="upperBounds">The upper bounds for the parameters. Must have the same number of parameters as the objective function.</param>
 /// <param name="withinBoxPenalty">An optional penalty function to apply to parameter values that are within the box bounds. If null, no within-box penalty is applied.</param>
 /// <returns>A new objective function that adds a large penalty for any parameter values that fall outside the specified box bounds. The penalty increases quadratically with the magnitude of the deviation from the nearest bound; if withinBoxPenalty is not null, it dominates and guides NM away from boundaries.</returns>
 public static Func<double[], double> WithBoxPenalty(Func<double[], double> objective, double[] lowerBounds, double[] upperBounds, Func<double[], double> withinBoxPenalty)
 {
  return (double[] x) =>
  {
   // clamp values into allowable bounds
   double[] xb = MathUtil.ClampArray(x, lowerBounds, upperBounds);
   // The within-box penalty is evaluated at the clamped point. A null function counts as zero.
   double penalty = withinBoxPenalty?.Invoke(xb) ?? 0.0;
   double clampPenalty = 0.0;
   for (int i = 0; i < x.Length; i++)
   {
    if (x[i] < lowerBounds[i])
    {
     double d = lowerBounds[i] - x[i];
     clampPenalty += d * d;
    }
    else if (x[i] > upperBounds[i])
    {
     double d = x[i] - upperBounds[i];
     clampPenalty += d * d;
    }
   }
   // A positive within-box penalty skips the objective entirely, and the result then depends only
   // on the penalties. Example: penalty 0.5 and clampPenalty 0 give 500000. Zero or negative
   // within-box values fall through to the plain clamp-penalty path.
   if (penalty > 0.0)
   {
    // Within-box penalty is primary; clamp penalty when over bounds
    return 1e6 * (penalty + clampPenalty);
   }
   double raw = objective(xb);
   if (clampPenalty > 0.0)
   {
    double scale = Math.Abs(raw) + 1.0;
    return raw + scale * 1e6 * clampPenalty;
   }

   return raw;
  };
 }

 /// <summary>
 /// Use the Nelder-Mead simplex minimizer on the supplied objective, clamping parameters into bounds.
 /// </summary>
 /// <param name="objective">The objective function to minimize.</param>
 /// <param name="initial">The initial guess for the minimization parameters.</param>
 /// <param name="lowerBounds">The lower bounds for the minimization parameters.</param>
 /// <param name="upperBounds">The upper bounds for the minimization parameters.</param>
 /// <returns>The optimized parameters that minimize the objective function within the specified bounds.</returns>
 public static double[] UseNelderMeadSimplex(
  Func<double[], double> objective,
  double[] initial,
  double[] lowerBounds,
  double[] upperBounds)
  => Minimizer.Minimize(objective, initial, lowerBounds, upperBounds, SimplexOptions(Numerics.Optimization.BoundHandling.Penalty)).Point.ToArray();

 /// <summary>
 /// Use the Nelder-Mead simplex minimizer on the supplied objective wrapped with box penalties.
 /// </summary>
 /// <param name="objective">The objective function to minimize.</param>
 /// <param name="initial">The initial guess for the minimization parameters.</param>
 /// <param name="lowerBounds">The lower bounds for the minimization parameters.</param>
 /// <param name="upperBounds">The upper bounds for the minimization parameters.</param>
 /// <param name="withinBoxPenalty">An optional penalty function applied within the specified bounds.</param>
 /// <returns>The optimized parameters that minimize the objective function within the specified bounds.</returns>
 public static double[] UseNelderMeadSimplex(
  Func<double[], double> objective,
  double[] initial,
  double[] lowerBounds,
  double[] upperBounds,
  Func<double[], double> withinBoxPenalty)
  => Minimizer.Minimize(
   WithBoxPenalty(objective, lowerBounds, upperBounds, withinBoxPenalty),
   initial,
   lowerBounds,
   upperBounds,
   SimplexOptions(Numerics.Optimization.BoundHandling.Penalty)).Point.ToArray();

 /// <summary>
 /// MaxIterations is passed as the cap on objective evaluations, not on simplex iterations. Penalty
 /// (the objective at the clamped point plus a box penalty) is the default handling.
 /// </summary>
 private static MinimizerOptions SimplexOptions(Numerics.Optimization.BoundHandling handling = Numerics.Optimization.BoundHandling.Penalty)
  => new()
  {
   Tolerance = NelderMeadSimplexOptions.ConvergenceTolerance,
   MaximumEvaluations = NelderMeadSimplexOptions.MaxIterations,
   BoundHandling = handling,
  };
}
