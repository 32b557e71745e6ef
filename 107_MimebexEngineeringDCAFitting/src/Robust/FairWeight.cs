using Mimebex.Engineering.DCA.Fitting.Abstractions;

namespace Mimebex.Engineering.DCA.Fitting.Robust;

/// <summary>
/// Fair weight function.
/// Continuous, smooth weighting that gradient blends between quadratic and absolute error behavior.
/// More responsive to outliers than Welsch, provides smooth transition.
/// </summary>
public sealed class FairWeight : IResidualWeightFunction
{
 /// <summary>
 /// Default threshold parameter for Fair weighting (95% efficiency).
 /// </summary>
 public const double DefaultThreshold = 1.4;

 /// <inheritdoc />
 public string Name => "Fair";

 /// <inheritdoc />
 public double ComputeWeight(double normalizedResidual, double threshold)
 {
  // Fair weight = 1 / (1 + |r| / threshold)
  double absResidual = Math.Abs(normalizedResidual);
  // The weight decays like 1/|r| and is never zero. Example: r equal to the threshold gives 0.5,
  // and r = 3 * threshold gives 0.25.
  return 1.0 / (1.0 + absResidual / threshold);
 }
}
