using Mimebex.Engineering.DCA.Fitting.Abstractions;

namespace Mimebex.Engineering.DCA.Fitting.Robust;

/// <summary>
/// Welsch (also known as Leclerc) weight function.
/// Gaussian-like weighting that heavily downweights extreme residuals while retaining smoothness.
/// Provides robustness against outliers with smooth gradient transitions.
/// </summary>
public sealed class WelschWeight : IResidualWeightFunction
{
 /// <summary>
 /// Default threshold parameter for Welsch weighting.
 /// </summary>
 public const double DefaultThreshold = 2.985;

 /// <inheritdoc />
 public string Name => "Welsch";

 /// <inheritdoc />
 public double ComputeWeight(double normalizedResidual, double threshold)
 {
  // Welsch weight = exp(-(r/threshold)^2)
  double ratio = normalizedResidual / threshold;
  // r equal to the threshold gives e^-1 ≈ 0.368. The weight is never negative and only underflows
  // to 0 for very large ratios.
  return Math.Exp(-ratio * ratio);
 }
}
