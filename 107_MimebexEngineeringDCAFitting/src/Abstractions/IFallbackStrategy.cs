namespace Mimebex.Engineering.DCA.Fitting.Abstractions;

/// <summary>
/// Decides whether a rejected fit is retried, and from which start.
/// </summary>
public interface IFallbackStrategy
{
  /// <summary>
  /// Whether another attempt follows attempt <paramref name="attemptNumber"/> (1-based).
  /// </summary>
  bool ShouldRetry(int attemptNumber, string rejectionReason);

  /// <summary>
  /// The starting parameters of the next attempt.
  /// </summary>
  double[] GetAlternativeGuess(double[] previousGuess, double[] previousResult, double[] lower, double[] upper, int attemptNumber);
}
