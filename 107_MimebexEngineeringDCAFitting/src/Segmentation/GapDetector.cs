using Mimebex.Engineering.DCA.Fitting.Abstractions;

namespace Mimebex.Engineering.DCA.Fitting.Segmentation;

/// <summary>
/// Detects segment boundaries at time gaps in data.
/// A gap indicates a period where no data exists (e.g., well shut in).
/// </summary>
public sealed class GapDetector : ISegmentBoundaryDetector
{
 /// <summary>
 /// Gets the minimum gap duration to be considered a segment boundary.
 /// </summary>
 public double MinGap { get; }

 /// <summary>
 /// Gets whether to use relative gap threshold based on median interval.
 /// </summary>
 public bool UseRelativeGap { get; }

 /// <summary>
 /// Gets the relative gap multiplier (times median interval).
 /// Only used if UseRelativeGap is true.
 /// </summary>
 public double RelativeGapMultiplier { get; }

 /// <inheritdoc />
 public string Name => "Gap";

 /// <summary>
 /// Create a gap detector with the specified threshold.
 /// </summary>
 /// <param name="minGap">Minimum gap duration threshold. Default is 30 units.</param>
 /// <param name="useRelativeGap">Whether to use relative gap threshold. Default is false.</param>
 /// <param name="relativeGapMultiplier">Multiplier for relative gap. Default is 3.0.</param>
 public GapDetector(double minGap = 30.0, bool useRelativeGap = false, double relativeGapMultiplier = 3.0)
 {
  if (minGap <= 0)
   throw new ArgumentException("Min gap must be positive.", nameof(minGap));
  MinGap = minGap;
  UseRelativeGap = useRelativeGap;
  RelativeGapMultiplier = relativeGapMultiplier;
 }

 /// <inheritdoc />
 public int[] DetectBoundaries(
  IReadOnlyList<double> time,
  IReadOnlyList<double> rate,
  IReadOnlyList<OperationalEvent>? operationalEvents = null)
 {
  if (time.Count < 2)
   return [];

  // Calculate intervals between consecutive points
  double[] intervals = new double[time.Count - 1];
  // Time is assumed ascending. A backward step gives a negative interval, which never reaches the
  // threshold.
  for (int i = 0; i < time.Count - 1; i++)
   intervals[i] = time[i + 1] - time[i];

  // Determine gap threshold
  double gapThreshold = MinGap;
  if (UseRelativeGap)
  {
   double medianInterval = MedianInterval(intervals);
   // The relative threshold can only raise MinGap, never lower it. Example: median 15 and
   // multiplier 3 give 45, while median 8 gives max(30, 24) = 30.
   gapThreshold = Math.Max(MinGap, medianInterval * RelativeGapMultiplier);
  }

  // Find gaps
  List<int> boundaries = [];
  for (int i = 0; i < intervals.Length; i++)
  {
   // The comparison is inclusive, so an interval exactly equal to the threshold is a gap. The
   // boundary index is the first sample after the gap.
   if (intervals[i] >= gapThreshold)
   {
    // Boundary is at index i+1 (start of segment after gap)
    boundaries.Add(i + 1);
   }
  }

  return [.. boundaries];
 }

 /// <summary>
 /// An even count averages the two middle values. An empty array returns 0, which leaves MinGap in
 /// control.
 /// </summary>
 private static double MedianInterval(double[] intervals)
 {
  if (intervals.Length == 0)
   return 0.0;

  double[] sorted = [.. intervals.OrderBy(i => i)];
  int mid = sorted.Length / 2;

  if (sorted.Length % 2 == 1)
   return sorted[mid];

  return (sorted[mid - 1] + sorted[mid]) / 2.0;
 }
}
