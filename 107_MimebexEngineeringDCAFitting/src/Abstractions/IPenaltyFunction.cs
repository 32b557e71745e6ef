namespace Mimebex.Engineering.DCA.Fitting.Abstractions;

/// <summary>
/// A penalty added to the objective for parameter sets that break a constraint.
/// </summary>
public interface IPenaltyFunction
{
  /// <summary>
  /// Returns 0 for feasible parameters and a positive value otherwise.
  /// </summary>
  double Compute(double[] parameters);
}
