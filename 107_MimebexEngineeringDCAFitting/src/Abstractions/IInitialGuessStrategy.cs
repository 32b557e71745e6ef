namespace Mimebex.Engineering.DCA.Fitting.Abstractions;

/// <summary>
/// Chooses the starting parameters of a fit from the data and the parameter bounds.
/// </summary>
public interface IInitialGuessStrategy
{
  /// <summary>
  /// Returns one starting value per bound, in the order of the bounds.
  /// </summary>
  double[] ComputeInitialGuess(IReadOnlyList<double> time, IReadOnlyList<double> rate, double[] lower, double[] upper);
}
