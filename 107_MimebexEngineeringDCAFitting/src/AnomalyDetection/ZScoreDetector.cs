using Mimebex.Engineering.DCA.Fitting.Abstractions;

namespace Mimebex.Engineering.DCA.Fitting.AnomalyDetection;

/// <summary>
/// Z-Score anomaly detection for points in a time series.
///
/// This detector uses a sliding window approach:
/// 1. For each point, compute the Z-Score within its local window
/// 2. A point is anomalous if |x - local_mean| &gt; n_sigma * local_std
///
/// Algorithm:
/// 1. Slide a window across the time/rate points
/// 2. Calculate mean (μ) and standard deviation (σ) within each window
/// 3. Calculate Z-Score = (x - μ) / σ for the center point
/// 4. Flag as anomalous if |Z-Score| exceeds threshold
///
/// The window size affects sensitivity - larger windows detect more subtle anomalies
/// but are less responsive to local trends.
///
/// Score is normalized to [0, 1] where 0 = normal, 1 = definite anomaly.
/// </summary>
public sealed class ZScoreDetector : IAnomalyDetector
{
  /// <summary>
  /// Size of the sliding window (must be at least 3).
  /// The center point's Z-score is computed within this window.
  /// </summary>
  public int WindowSize { get; }

  /// <summary>
  /// Number of standard deviations from mean to flag as anomalous.
  /// Typically 2-3 for practical use.
  /// </summary>
  public double NSigma { get; }

  /// <summary>
  /// Creates a new Z-score detector.
  /// </summary>
  /// <param name="windowSize">Sliding window size (minimum 3). Default 10.</param>
  /// <param name="nSigma">Standard deviations threshold (standard=3.0).</param>
  public ZScoreDetector(int windowSize = 10, double nSigma = 3.0)
  {
    if (windowSize < 3)
    {
      throw new ArgumentException("Window size must be at least 3.", nameof(windowSize));
    }

    if (nSigma <= 0)
    {
      throw new ArgumentException("N-sigma must be positive.", nameof(nSigma));
    }

    WindowSize = windowSize;
    NSigma = nSigma;
  }

  /// <inheritdoc />
  public double[] DetectAnomalies(IReadOnlyList<double> time, IReadOnlyList<double> rate)
  {
    if (rate.Count == 0)
    {
      return [];
    }

    var scores = new double[rate.Count];

    for (int i = 0; i < rate.Count; i++)
    {
      // Collect values in the window around point i
      int halfWindow = WindowSize / 2;
      // The window reaches halfWindow points on each side and is clipped at the ends, so edge
      // points get one-sided, smaller windows. WindowSize 10 gives up to 10 neighbours, and
      // WindowSize 11 gives the same.
      int windowStart = Math.Max(0, i - halfWindow);
      int windowEnd = Math.Min(rate.Count, i + halfWindow + 1);

      // Extract valid points in window (skip point i - we compute anomaly score comparing to window)
      var windowTimes = new List<double>();
      var windowRates = new List<double>();

      for (int j = windowStart; j < windowEnd; j++)
      {
        // Leaving point i out keeps a spike from inflating the mean and spread it is measured
        // against.
        if (j != i)
        {
          windowTimes.Add(time[j]);
          windowRates.Add(rate[j]);
        }
      }

      // With WindowSize 3, each end point has only one neighbour and always scores 0. A two-point
      // series likewise scores nothing.
      if (windowRates.Count < 2)
      {
        scores[i] = 0.0;
        continue;
      }

      // Compute window statistics
      double mean = windowRates.Average();
      // This is the population spread of the raw rates around their mean, not around the trend
      // line. A steep trend therefore widens stdDev and lowers every z-score.
      double stdDev = Math.Sqrt(windowRates.Sum(v => (v - mean) * (v - mean)) / windowRates.Count);

      // Compute trend based on time
      double timeMean = windowTimes.Average();
      double timeDenom = windowTimes.Sum(t => (t - timeMean) * (t - timeMean));
      double slope = 0.0;
      // When all neighbour times are equal, slope stays 0 and the prediction is just the mean.
      if (timeDenom > 0)
      {
        for (int k = 0; k < windowTimes.Count; k++)
        {
          slope += (windowTimes[k] - timeMean) * (windowRates[k] - mean);
        }

        // For neighbours at t=1, 2, 4, 5 with rates 100, 90, 70, 60, the slope is -10 and the
        // prediction at t=3 is 80. stdDev is about 15.8, so a rate of 150 gives z ≈ 4.43 and, with
        // NSigma 3, a score of about 0.48.
        slope /= timeDenom;
      }

      // Predicted "normal" value at point i, extrapolating the window's slope so
      // legitimate trends (sub-/super-linear decline) aren't flagged as anomalies.
      double predicted = mean + (slope * (time[i] - timeMean));

      // Constant neighbours give slope 0, so any departure above 1e-10 scores a full 1 rather than
      // a graded score.
      if (stdDev < 1e-10)
      {
        // All points in window are nearly identical - anomalousness depends on whether
        // this point deviates from the trend, not from the local flat value.
        scores[i] = Math.Abs(rate[i] - predicted) > 1e-10 ? 1.0 : 0.0;
        continue;
      }

      // Compute Z-score of point i relative to its local neighborhood trend
      double zScore = Math.Abs((rate[i] - predicted) / stdDev);

      // Normalize score: 0 at or below nSigma, 1 at twice nSigma
      scores[i] = Math.Min(1.0, Math.Max(0.0, (zScore - NSigma) / NSigma));
    }

    return scores;
  }

  /// <inheritdoc />
  public int[] GetAnomalyIndices(IReadOnlyList<double> time, IReadOnlyList<double> rate, double threshold = 0.5)
  {
    return [.. DetectAnomalies(time, rate)
      .Select((score, index) => (score, index))
      .Where(x => x.score >= threshold)
      .Select(x => x.index)];
  }
}
