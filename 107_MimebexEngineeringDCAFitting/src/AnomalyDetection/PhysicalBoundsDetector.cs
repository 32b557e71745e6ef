using Mimebex.Engineering.DCA.Fitting.Abstractions;

namespace Mimebex.Engineering.DCA.Fitting.AnomalyDetection;

/// <summary>
/// Physical bounds detector for subsurface rates.
///
/// Flags points as anomalous if their rate is outside expected physical bounds.
/// For example, rates can't be negative (no production is zero at minimum, not negative),
/// and unusually high rates might indicate measurement spikes or errors.
///
/// This is a simple domain-knowledge based detector useful when outliers can be
/// defined by physics rather than statistics.
///
/// Score is binary: 0 = normal, 1 = anomalous (outside bounds).
/// </summary>
public sealed class PhysicalBoundsDetector : IAnomalyDetector
{
  /// <summary>
  /// Minimum allowed rate (flag if rate &lt; minRate).
  /// Typically 0 for oil/gas/water wells.
  /// </summary>
  public double MinRate { get; }

  /// <summary>
  /// Maximum allowed rate (flag if rate &gt; maxRate).
  /// Typically some multiple above the typical peak rate.
  /// </summary>
  public double MaxRate { get; }

  /// <summary>
  /// Whether to flag zero rates as anomalies (usually they're valid).
  /// </summary>
  public bool FlagZeroRates { get; }

  /// <summary>
  /// Creates a new physical bounds detector.
  /// </summary>
  /// <param name="minRate">Minimum allowed rate. Default 0.</param>
  /// <param name="maxRate">Maximum allowed rate. Default is positive infinity.</param>
  /// <param name="flagZeroRates">Whether to flag zero rates as anomalies. Default false (zero is valid).</param>
  public PhysicalBoundsDetector(double minRate = 0.0, double maxRate = double.PositiveInfinity, bool flagZeroRates = false)
  {
    MinRate = minRate;
    MaxRate = maxRate;
    FlagZeroRates = flagZeroRates;
  }

  /// <inheritdoc />
  public double[] DetectAnomalies(IReadOnlyList<double> time, IReadOnlyList<double> rate)
  {
    // There is no minimum length; time is ignored, and empty input gives an empty array.
    var scores = new double[rate.Count];

    for (int i = 0; i < rate.Count; i++)
    {
      double r = rate[i];

      // Check bounds
      if (r < MinRate)
      {
        // Comparisons are strict, so a rate exactly equal to MinRate or MaxRate is normal.
        scores[i] = 1.0;
      }
      else if (r > MaxRate)
      {
        scores[i] = 1.0;
      }
      else if (FlagZeroRates && Math.Abs(r) < 1e-10)
      {
        // Reached only for in-bounds rates. With a positive MinRate, zeros are already flagged
        // whatever FlagZeroRates says. The 1e-10 tolerance also catches tiny non-zero rates.
        scores[i] = 1.0;
      }
      else
      {
        // A NaN rate fails every comparison above and ends up here with a score of 0.
        scores[i] = 0.0;
      }
    }

    return scores;
  }

  /// <inheritdoc />
  public int[] GetAnomalyIndices(IReadOnlyList<double> time, IReadOnlyList<double> rate, double threshold = 0.5)
  {
    // PhysicalBoundsDetector outputs only 0 or 1, so any threshold in (0, 1) works
    return [.. DetectAnomalies(time, rate)
      .Select((score, index) => (score, index))
      .Where(x => x.score >= threshold)
      .Select(x => x.index)];
  }
}
