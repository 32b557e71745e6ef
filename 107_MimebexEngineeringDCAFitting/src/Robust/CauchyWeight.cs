using Mimebex.Engineering.DCA.Fitting.Abstractions;

namespace Mimebex.Engineering.DCA.Fitting.Robust;

/// <summary>
/// Cauchy (Lorentzian) weight function.
/// Heavily downweights extreme outliers, providing strong robustness.
/// Samples close to the mean retain high weight while extreme outliers are heavily penalized.
/// </summary>
public sealed class CauchyWeight : IResidualWeightFunction
{
 /// <summary>
 /// Default threshold for Cauchy weighting.
 /// </summary>
 public const double DefaultThreshold = 2.385;

 /// <inheritdoc />
 public string Name => "Cauchy";

 /// <inheritdoc />
 public double ComputeWeight(double normalizedResidual, double threshold)
 {
  // Cauchy weight = 1 / (1 + (r/threshold)^2)
  double ratio = normalizedResidual / threshold;
  // The sign of r does not matter. The weight never reaches zero. Example: r equal to the
  // threshold gives 0.5, and r = 3 * threshold gives 0.1.
  return 1.0 / (1.0 + ratio * ratio);
 }
}
