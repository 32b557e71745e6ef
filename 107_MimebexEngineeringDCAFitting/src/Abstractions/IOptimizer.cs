namespace Mimebex.Engineering.DCA.Fitting.Abstractions;

/// <summary>
/// Minimizes a scalar objective over a box of parameter bounds.
/// </summary>
public interface IOptimizer
{
  /// <summary>
  /// Returns the parameters, inside [lower, upper], at which the objective was found smallest.
  /// </summary>
  /// <param name="objective">The function to minimize.</param>
  /// <param name="initial">The starting parameters.</param>
  /// <param name="lower">Lower bound of each parameter.</param>
  /// <param name="upper">Upper bound of each parameter.</param>
  double[] Minimize(Func<double[], double> objective, double[] initial, double[] lower, double[] upper);
}
