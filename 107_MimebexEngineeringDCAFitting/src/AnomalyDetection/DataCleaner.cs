namespace Mimebex.Engineering.DCA.Fitting.AnomalyDetection;

/// <summary>
/// Cleans a 2D point array by removing or interpolating outlier points.
/// </summary>
public static class DataCleaner
{
  /// <summary>
  /// Cleans the input arrays by removing or interpolating anomalous points.
  /// </summary>
  /// <param name="time">The time array.</param>
  /// <param name="rate">The rate array.</param>
  /// <param name="windowSize">Window size for anomaly detection.</param>
  /// <param name="nSigma">Number of sigma for outlier threshold.</param>
  /// <param name="mode">How to handle outliers — remove from output or interpolate from neighbors.</param>
  /// <returns>Cleaned time and rate arrays.</returns>
  public static (double[] cleanTime, double[] cleanRate) Clean(
      IReadOnlyList<double> time,
      IReadOnlyList<double> rate,
      int windowSize = 10,
      double nSigma = 3.0,
      CleanMode mode = CleanMode.Interpolate)
  {
    // Null inputs throw here, before the length and size checks.
    ArgumentNullException.ThrowIfNull(time);
    ArgumentNullException.ThrowIfNull(rate);

    if (time.Count != rate.Count)
    {
      throw new ArgumentException("time and rate arrays must have the same length");
    }

    // Fewer than three points is rejected even though the detector itself would accept them.
    if (time.Count < 3)
    {
      throw new ArgumentException("At least 3 data points required");
    }

    // Detect anomalies using Z-Score method
    var detector = new ZScoreDetector(windowSize, nSigma);
    // Only the Z-score detector decides what is cleaned. A windowSize below 3 or an nSigma that is
    // not positive throws from its constructor.
    var anomalyScores = detector.DetectAnomalies(time, rate);

    // Collect outlier indices
    var outlierSet = new HashSet<int>();
    for (int i = 0; i < anomalyScores.Length; i++)
    {
      // Any positive score counts, so a point just past nSigma is treated as an outlier. This is
      // stricter than the 0.5 default of GetAnomalyIndices.
      if (anomalyScores[i] > 0.0)
      {
        outlierSet.Add(i);
      }
    }

    if (outlierSet.Count == 0)
    {
      // Returns copies even when nothing is flagged, so the caller never gets back its own
      // collections.
      return (time.ToArray(), rate.ToArray());
    }

    // Remove outliers
    if (mode == CleanMode.Remove)
    {
      // Both arrays shrink together and may end up shorter than three points.
      return RemoveOutliers(time, rate, outlierSet);
    }

    // Interpolate outliers
    return InterpolateOutliers(time, rate, outlierSet);
  }

  private static (double[] time, double[] rate) RemoveOutliers(
      IReadOnlyList<double> time,
      IReadOnlyList<double> rate,
      HashSet<int> outlierIndices)
  {
    var cleanTime = new List<double>();
    var cleanRate = new List<double>();

    for (int i = 0; i < time.Count; i++)
    {
      if (!outlierIndices.Contains(i))
      {
        cleanTime.Add(time[i]);
        cleanRate.Add(rate[i]);
      }
    }

    return (cleanTime.ToArray(), cleanRate.ToArray());
  }

  private static (double[] time, double[] rate) InterpolateOutliers(
      IReadOnlyList<double> time,
      IReadOnlyList<double> rate,
      HashSet<int> outlierIndices)
  {
    var resultRates = rate.ToArray();

    foreach (var outlierIdx in outlierIndices)
    {
      // The neighbour search skips past runs of flagged points, so every value read below is an
      // unflagged original. The order in which the HashSet is visited therefore cannot change the
      // result.
      int prevIdx = outlierIdx - 1;
      while (prevIdx >= 0 && outlierIndices.Contains(prevIdx))
      {
        prevIdx--;
      }

      int nextIdx = outlierIdx + 1;
      while (nextIdx < rate.Count && outlierIndices.Contains(nextIdx))
      {
        nextIdx++;
      }

      // If every point is flagged, no branch runs and the original rates are kept.
      if (prevIdx >= 0 && nextIdx < rate.Count)
      {
        double t1 = time[prevIdx];
        double t2 = time[nextIdx];
        double r1 = rate[prevIdx];
        double r2 = rate[nextIdx];

        // Interpolation is by time, not index. With t1=10, t2=20, r1=100, r2=50 and the outlier at
        // t=12, weight is 0.2 and the result is 90.
        double weight = (time[outlierIdx] - t1) / (t2 - t1);
        resultRates[outlierIdx] = r1 + (weight * (r2 - r1));
      }
      else if (prevIdx >= 0)
      {
        // A trailing run of outliers is held flat at the last good value, with no extrapolation.
        resultRates[outlierIdx] = rate[prevIdx];
      }
      else if (nextIdx < rate.Count)
      {
        resultRates[outlierIdx] = rate[nextIdx];
      }
    }

    // Times are unchanged, so this mode always keeps the input length.
    return (time.ToArray(), resultRates);
  }

  /// <summary>
  /// Mode for handling detected outliers.
  /// </summary>
  public enum CleanMode
  {
    /// <summary>Remove outliers from output.</summary>
    Remove,

    /// <summary>Interpolate outliers from neighboring values.</summary>
    Interpolate,
  }
}
