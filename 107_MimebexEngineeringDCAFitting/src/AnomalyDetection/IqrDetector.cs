using Mimebex.Engineering.DCA.Fitting.Abstractions;

namespace Mimebex.Engineering.DCA.Fitting.AnomalyDetection;

/// <summary>
/// Inter-Quartile Range (IQR) anomaly detection for points.
///
/// This detector uses the IQR method, a robust statistical method for identifying outliers
/// based on the interquartile range and whisker lengths. It's more resistant to anomalous
/// errors than Z-Score because it uses robust statistics (quartiles vs mean/std).
///
/// Algorithm:
/// 1. Compute Q1 (25th percentile), Q3 (75th percentile), and IQR = Q3 - Q1
/// 2. Compute lower and upper bounds: Q1 - multiplier*IQR, Q3 + multiplier*IQR
/// 3. Flag points outside bounds as anomalous
///
/// The multiplier (typically 1.5) controls sensitivity. Higher values = more permissive.
///
/// Score is normalized to [0, 1] where 0 = normal, 1 = definite anomaly.
/// Score is based on how far outside the IQR bounds the point is.
/// </summary>
public sealed class IqrDetector : IAnomalyDetector
{
  /// <summary>
  /// IQR multiplier (typically 1.5).
  /// </summary>
  public double Multiplier { get; }

  /// <summary>
  /// Creates a new IQR detector.
  /// </summary>
  /// <param name="multiplier">Multiplier for IQR bounds (standard=1.5).</param>
  public IqrDetector(double multiplier = 1.5)
  {
    if (multiplier <= 0)
    {
      throw new ArgumentException("Multiplier must be positive.", nameof(multiplier));
    }

    Multiplier = multiplier;
  }

  /// <inheritdoc />
  public double[] DetectAnomalies(IReadOnlyList<double> time, IReadOnlyList<double> rate)
  {
    // Fewer than four points scores all zeros.
    if (rate.Count < 4)
    {
      return new double[rate.Count];
    }

    // Sort rate values
    var sortedRate = rate.OrderBy(r => r).ToArray();

    // Compute quartiles
    double q1 = Percentile(sortedRate, 25);
    double q3 = Percentile(sortedRate, 75);
    double iqr = q3 - q1;

    // An IQR near zero means the middle half of the values is flat. In that case nothing is
    // flagged, and the division by iqr below is never reached.
    if (iqr < 1e-10)
    {
      return new double[rate.Count];
    }

    // Compute bounds
    double lower = q1 - (Multiplier * iqr);
    double upper = q3 + (Multiplier * iqr);

    // Score based on distance from bounds
    var scores = new double[rate.Count];
    for (int i = 0; i < rate.Count; i++)
    {
      double r = rate[i];

      // Comparisons are strict, so a point exactly on a bound scores 0.
      if (r < lower)
      {
        // Point is below lower bound - score increases as it moves further below
        double distanceBelow = (lower - r) / iqr;
        // The score rises linearly past the bound and reaches 1 at Multiplier*IQR beyond it. With
        // Q1=80, Q3=120 and multiplier 1.5, upper is 180; a rate of 210 scores (30/40)/1.5 = 0.5,
        // and 240 scores 1.
        scores[i] = Math.Min(1.0, distanceBelow / Multiplier);
      }
      else if (r > upper)
      {
        // Point is above upper bound - score increases as it moves further above
        double distanceAbove = (r - upper) / iqr;
        scores[i] = Math.Min(1.0, distanceAbove / Multiplier);
      }
      else
      {
        scores[i] = 0.0;
      }
    }

    return scores;
  }

  /// <inheritdoc />
  public int[] GetAnomalyIndices(IReadOnlyList<double> time, IReadOnlyList<double> rate, double threshold = 0.5)
  {
    // The threshold is inclusive: a score equal to it is returned.
    return [.. DetectAnomalies(time, rate)
      .Select((score, index) => (score, index))
      .Where(x => x.score >= threshold)
      .Select(x => x.index)];
  }

  /// <summary>
  /// Compute the nth percentile of sorted values.
  /// </summary>
  private static double Percentile(double[] sorted, double percentile)
  {
    // Rank position = percentile/100 * (n-1)
    double position = (percentile / 100.0) * (sorted.Length - 1);
    // Requires a non-empty ascending array. For n=5, the 25th percentile sits at position 1.0 and
    // returns sorted[1]. For n=6, position 1.25 gives 0.75*sorted[1] + 0.25*sorted[2].
    int lower = (int)Math.Floor(position);
    int upper = (int)Math.Ceiling(position);

    if (lower == upper)
    {
      return sorted[lower];
    }

    // Linear interpolation between lower and upper
    double weight = position - lower;
    return (sorted[lower] * (1.0 - weight)) + (sorted[upper] * weight);
  }
}
