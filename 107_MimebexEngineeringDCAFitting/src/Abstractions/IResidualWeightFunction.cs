namespace Mimebex.Engineering.DCA.Fitting.Abstractions;

/// <summary>
/// A robust (M-estimator) weight as a function of a standardized residual.
/// </summary>
public interface IResidualWeightFunction
{
  /// <summary>
  /// Short name of the weight function.
  /// </summary>
  string Name { get; }

  /// <summary>
  /// The weight of a point with the given standardized residual and tuning threshold.
  /// </summary>
  double ComputeWeight(double normalizedResidual, double threshold);
}
