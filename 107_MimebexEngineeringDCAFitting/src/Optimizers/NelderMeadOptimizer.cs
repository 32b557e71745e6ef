using Mimebex.Engineering.DCA.Fitting.Abstractions;
using Mimebex.Numerics.Optimization;

namespace Mimebex.Engineering.DCA.Fitting.Optimizers;

/// <summary>
/// Nelder-Mead simplex optimization algorithm.
/// Derivative-free method suitable for noisy objectives and non-smooth functions.
/// </summary>
public class NelderMeadOptimizer : IOptimizer
{
 /// <summary>
 /// Gets or sets the maximum number of iterations.
 /// </summary>
 public int MaxIterations { get; set; } = 1000;

 /// <summary>
 /// Gets or sets the convergence tolerance.
 /// </summary>
 public double ConvergenceTolerance { get; set; } = 1e-8;

 /// <summary>
 /// Gets or sets the penalty weight for box constraint violations.
 /// </summary>
 public double BoxPenaltyWeight { get; set; } = 1e6;

 /// <inheritdoc />
 public double[] Minimize(Func<double[], double> objective, double[] initial, double[] lower, double[] upper)
 {
  // The objective is evaluated at the point clamped into bounds, plus BoxPenaltyWeight times the
  // squared excursion. MaxIterations is passed as the cap on objective evaluations.
  return [.. Minimizer.Minimize(objective, initial, lower, upper, new MinimizerOptions
  {
   Tolerance = ConvergenceTolerance,
   MaximumEvaluations = MaxIterations,
   BoundHandling = BoundHandling.Penalty,
   BoxPenaltyWeight = BoxPenaltyWeight
  }).PointOrThrow()];
 }
}
