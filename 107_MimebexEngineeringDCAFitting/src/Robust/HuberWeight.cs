using Mimebex.Engineering.DCA.Fitting.Abstractions;

namespace Mimebex.Engineering.DCA.Fitting.Robust;

/// <summary>
/// Huber M-estimator weighting strategy.
/// Quadratic for small residuals, linear for large residuals.
/// Piecewise transition at threshold.
/// </summary>
public sealed class HuberWeight : IResidualWeightFunction
{
 /// <summary>
 /// Default threshold for Huber weighting.
 /// </summary>
 public const double DefaultThreshold = 1.345;

 /// <inheritdoc />
 public string Name => "Huber";

 /// <inheritdoc />
 public double ComputeWeight(double normalizedResidual, double threshold)
 {
  double absResidual = Math.Abs(normalizedResidual);
  // The weight is 1 up to the threshold and threshold/|r| beyond it, so it is continuous there.
  // Example: r = 2 * threshold gives 0.5.
  if (absResidual <= threshold)
   return 1.0;
  return threshold / absResidual;
 }
}
