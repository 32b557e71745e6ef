using Mimebex.Engineering.DCA.Fitting.Abstractions;

namespace Mimebex.Engineering.DCA.Fitting.AnomalyDetection;

/// <summary>
/// Median Absolute Deviation (MAD) anomaly detection for points.
///
/// This detector uses the MAD method, a robust statistical method for identifying outliers
/// that is more resistant to anomalous errors than Z-Score because it uses robust statistics.
///
/// Algorithm:
/// 1. Compute global median of all rate values
/// 2. Compute MAD = median(|xi - median|) - the median of absolute deviations
/// 3. Use consistency constant k = 1.4826 to make MAD comparable to standard deviation
/// 4. Point is anomalous if |xi - median| &gt; threshold * MAD_scaled
///
/// Score is normalized to [0, 1] where 0 = normal, 1 = definite anomaly.
/// Points at or below the threshold score 0; the score reaches 1 at twice the threshold.
/// </summary>
public sealed class MadDetector : IAnomalyDetector
{
  /// <summary>
  /// MAD consistency constant (1.4826 for normal distribution).
  /// Makes MAD comparable to standard deviation for normal distributions.
  /// </summary>
  public const double MadScaleFactor = 1.4826;

  /// <summary>
  /// Threshold in scaled MAD units (typically 2.0-3.5, default 3.0).
  /// </summary>
  public double Threshold { get; }

  /// <summary>
  /// Creates a new MAD detector.
  /// </summary>
  /// <param name="threshold">Scaled MAD threshold (standard=3.0).</param>
  public MadDetector(double threshold = 3.0)
  {
    if (threshold <= 0)
    {
      throw new ArgumentException("Threshold must be positive.", nameof(threshold));
    }

    Threshold = threshold;
  }

  /// <inheritdoc />
  public double[] DetectAnomalies(IReadOnlyList<double> time, IReadOnlyList<double> rate)
  {
    // Fewer than three points scores all zeros.
    if (rate.Count < 3)
    {
      return new double[rate.Count];
    }

    // Compute global median and MAD
    double p50 = Median(rate);
    double mad = ComputeMad(rate, p50);

    // MAD is zero when more than half the values equal the median. Then no point is flagged,
    // however far it lies, and the division below is never reached.
    if (mad < 1e-10)
    {
      return new double[rate.Count];
    }

    // Scale MAD for consistency with standard deviation
    double mad_scaled = mad * MadScaleFactor;

    var scores = new double[rate.Count];

    for (int i = 0; i < rate.Count; i++)
    {
      // Uses one global median, so a real decline trend widens the MAD rather than being followed.
      // With median 100 and MAD 10, the scaled MAD is 14.826; a rate of 160 gives a deviation of
      // about 4.05 and, with Threshold 3, a score of about 0.35.
      double deviation = Math.Abs(rate[i] - p50) / mad_scaled;

      // Normalize score: 0 at or below Threshold, 1 at twice the Threshold
      scores[i] = Math.Min(1.0, Math.Max(0.0, (deviation - Threshold) / Threshold));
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

  /// <summary>
  /// Compute MAD (Median Absolute Deviation) of values from median.
  /// </summary>
  /// <param name="values">The values.</param>
  /// <param name="median">The median (calculated if not provided).</param>
  /// <returns>The MAD.</returns>
  public static double ComputeMad(IReadOnlyList<double> values, double? median = null)
  {
    // Median would index out of range on an empty array, so empty input returns 0 here.
    if (values.Count == 0)
    {
      return 0.0;
    }

    // A supplied median is used as given, which lets DetectAnomalies reuse the one it has already
    // computed.
    double med = median ?? Median(values);
    double[] deviations = [.. values.Select(v => Math.Abs(v - med))];
    return Median(deviations);
  }

  /// <summary>
  /// Compute the median of a sequence of values.
  /// </summary>
  private static double Median(IReadOnlyList<double> values)
  {
    // Sorts a copy, so the caller's order is untouched.
    var sorted = values.OrderBy(v => v).ToArray();
    int n = sorted.Length;

    if (n % 2 == 1)
    {
      return sorted[n / 2];
    }
    else
    {
      // An even count averages the two middle values: {1, 2, 3, 4} gives 2.5.
      return (sorted[n / 2 - 1] + sorted[n / 2]) / 2.0;
    }
  }
}
