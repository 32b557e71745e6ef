using Mimebex.Engineering.DCA.Fitting.Abstractions;

namespace Mimebex.Engineering.DCA.Fitting.Robust;

/// <summary>
/// Tukey's Bisquare (Biweight) weight function.
/// Downweights outliers by applying a polynomial weight, giving zero weight to extreme outliers.
/// Provides complete rejection of extreme points beyond threshold.
/// </summary>
public sealed class BisquareWeight : IResidualWeightFunction
{
 /// <summary>
 /// Default threshold for bisquare weighting.
 /// </summary>
 public const double DefaultThreshold = 4.685;

 /// <inheritdoc />
 public string Name => "Bisquare";

 /// <inheritdoc />
 public double ComputeWeight(double normalizedResidual, double threshold)
 {
  double absResidual = Math.Abs(normalizedResidual);
  // Residuals beyond the threshold get weight 0 and are fully rejected. Example: r = 2.3425 (ratio
  // 0.5) gives (1 - 0.25)² = 0.5625.
  if (absResidual > threshold)
   return 0.0;

  double ratio = absResidual / threshold;
  double oneMinusRatioSq = 1.0 - ratio * ratio;
  return oneMinusRatioSq * oneMinusRatioSq;
 }
}
