using Mimebex.Engineering.DCA.Fitting.Abstractions;

namespace Mimebex.Engineering.DCA.Fitting.Segmentation;

/// <summary>
/// Detects segment boundaries at significant rate drops.
/// A rate drop may indicate a new operational phase (e.g., well shut-in resuming).
/// </summary>
public sealed class RateDropDetector : ISegmentBoundaryDetector
{
 /// <summary>
 /// Gets the minimum fractional decrease to qualify as a boundary.
 /// </summary>
 public double MinDecreasePercent { get; }

 /// <summary>
 /// Gets the number of points to look ahead for confirming the drop.
 /// </summary>
 public int LookAhead { get; }

 /// <inheritdoc />
 public string Name => "RateDrop";

 /// <summary>
 /// Create a rate drop detector with the specified threshold.
 /// </summary>
 /// <param name="minDecreasePercent">Minimum fractional decrease to qualify as a boundary. Default is 0.5 (50%).</param>
 /// <param name="lookAhead">Number of points to look ahead for confirmation. Default is 3.</param>
 public RateDropDetector(double minDecreasePercent = 0.5, int lookAhead = 3)
 {
  if (minDecreasePercent <= 0 || minDecreasePercent > 1)
   throw new ArgumentException("Decrease percent must be between 0 and 1.", nameof(minDecreasePercent));
  MinDecreasePercent = minDecreasePercent;
  // A look-ahead below 1 is raised to 1, so the confirmation window always contains the drop
  // point.
  LookAhead = Math.Max(1, lookAhead);
 }

 /// <inheritdoc />
 public int[] DetectBoundaries(
  IReadOnlyList<double> time,
  IReadOnlyList<double> rate,
  IReadOnlyList<OperationalEvent>? operationalEvents = null)
 {
  if (rate.Count < 3)
   return [];

  List<int> boundaries = [];

  for (int i = 1; i < rate.Count; i++)
  {
   double prevRate = rate[i - 1];
   // A zero or negative previous rate would make the fractional change meaningless, so that step
   // is skipped.
   if (prevRate <= 0)
    continue;

   double currentRate = rate[i];
   double decrease = (prevRate - currentRate) / prevRate;

   // Example: with 0.5, a step from 100 to 40 is a 60% drop. It counts only if the window points
   // stay below 100 * (1 - 0.25) = 75.
   if (decrease >= MinDecreasePercent && IsSustainedDecrease(rate, i, prevRate))
   {
    boundaries.Add(i); // Boundary at the drop point
   }
  }

  return [.. boundaries];
 }

 private bool IsSustainedDecrease(IReadOnlyList<double> rate, int index, double baseline)
 {
  // The window starts at the drop point itself and is cut at the end of the data. Drops near the
  // end therefore need only the points that remain.
  int end = Math.Min(index + LookAhead, rate.Count);
  int decreaseCount = 0;

  for (int i = index; i < end; i++)
  {
   if (rate[i] < baseline * (1.0 - MinDecreasePercent * 0.5))
   {
    decreaseCount++;
   }
  }

  int required = Math.Min(LookAhead, end - index);
  return decreaseCount >= required;
 }
}
