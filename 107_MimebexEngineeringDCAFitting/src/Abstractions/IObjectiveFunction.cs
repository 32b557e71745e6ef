namespace Mimebex.Engineering.DCA.Fitting.Abstractions;

/// <summary>
/// Summarizes the misfit between observed and predicted values as one number to minimize.
/// </summary>
public interface IObjectiveFunction
{
  /// <summary>
  /// Computes the misfit. A null weights list weights every point by 1.
  /// </summary>
  double Compute(IReadOnlyList<double> observed, IReadOnlyList<double> predicted, IReadOnlyList<double>? weights);
}
