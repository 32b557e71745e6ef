using Mimebex.Engineering.DCA.Fitting.Abstractions;

namespace Mimebex.Engineering.DCA.Fitting.AnomalyDetection;

/// <summary>
/// Rate of change anomaly detection for subsurface rates.
///
/// This detector identifies points where the rate changes dramatically between consecutive
/// time intervals. Such dramatic changes might indicate:
/// - Measurement spikes or reading errors
/// - Reservoir events (injection, acid jobs, etc.)
/// - Equipment malfunction
///
/// Algorithm:
/// 1. Compute relative change: |rate[i] - rate[i-1]| / rate[i-1]
/// 2. Also compute change relative to time interval: (change / dt)
/// 3. Flag as anomalous if relative change exceeds threshold (default 50% per time unit)
///
/// Score is normalized to [0, 1] where 0 = smooth progression, 1 = dramatic spike.
/// Higher relative changes receive higher scores.
/// </summary>
public sealed class RateOfChangeDetector : IAnomalyDetector
{
  /// <summary>
  /// Maximum expected relative change per time unit (e.g., 0.5 = 50% per day).
  /// </summary>
  public double MaxRelativeChange { get; }

  /// <summary>
  /// Creates a new rate of change detector.
  /// </summary>
  /// <param name="maxRelativeChange">Max relative change per unit time (default 0.5 = 50%).</param>
  public RateOfChangeDetector(double maxRelativeChange = 0.5)
  {
    if (maxRelativeChange <= 0)
    {
      throw new ArgumentException("Max relative change must be positive.", nameof(maxRelativeChange));
    }

    MaxRelativeChange = maxRelativeChange;
  }

  /// <inheritdoc />
  public double[] DetectAnomalies(IReadOnlyList<double> time, IReadOnlyList<double> rate)
  {
    // With fewer than two points there is no pair to compare.
    if (rate.Count < 2)
    {
      return new double[rate.Count];
    }

    var scores = new double[rate.Count];

    for (int i = 0; i < rate.Count; i++)
    {
      double relativeChangeRate = 0.0;

      // Look at rate change from previous point
      if (i > 0)
      {
        // The previous rate is the divisor, so a zero or negative previous rate skips this side. A
        // jump up from zero is then scored only by its later pair.
        if (rate[i - 1] > 0)
        {
          double dt = time[i] - time[i - 1];
          // Equal or decreasing times skip the pair, so duplicate timestamps never score.
          if (dt > 0)
          {
            // Relative change per unit time
            double relativeChangePerTime = Math.Abs((rate[i] - rate[i - 1]) / rate[i - 1]) / dt;
            // Change is relative to the earlier rate, so it is asymmetric: 100→50 is 0.5, but
            // 50→100 is 1.0. With MaxRelativeChange 0.5 and dt 1, 100→160 scores 0.2, and 100→200
            // scores 1.
            double score = Math.Max(0.0, (relativeChangePerTime - MaxRelativeChange) / MaxRelativeChange);
            relativeChangeRate = Math.Max(relativeChangeRate, score);
          }
        }
      }

      // Also look at rate change to next point
      if (i < rate.Count - 1)
      {
        if (rate[i] > 0)
        {
          double dt = time[i + 1] - time[i];
          if (dt > 0)
          {
            double relativeChangePerTime = Math.Abs((rate[i + 1] - rate[i]) / rate[i]) / dt;
            double score = Math.Max(0.0, (relativeChangePerTime - MaxRelativeChange) / MaxRelativeChange);
            // Each pair's score goes to both of its endpoints, so one spike also raises the scores
            // of its neighbours.
            relativeChangeRate = Math.Max(relativeChangeRate, score);
          }
        }
      }

      // The two sides stay unclamped until here; only their maximum is capped at 1.
      scores[i] = Math.Min(1.0, relativeChangeRate);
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
