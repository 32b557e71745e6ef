namespace Mimebex.Engineering.DCA.Fitting.Abstractions;

/// <summary>
/// Scores each point of a rate series for how anomalous it is.
/// </summary>
public interface IAnomalyDetector
{
  /// <summary>
  /// One score per rate point, in [0, 1]: 0 is normal, 1 a definite anomaly.
  /// </summary>
  double[] DetectAnomalies(IReadOnlyList<double> time, IReadOnlyList<double> rate);

  /// <summary>
  /// Indices of the points whose score is at or above <paramref name="threshold"/>.
  /// </summary>
  int[] GetAnomalyIndices(IReadOnlyList<double> time, IReadOnlyList<double> rate, double threshold = 0.5);
}
