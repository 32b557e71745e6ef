using Mimebex.Engineering.DCA.Fitting.Abstractions;

namespace Mimebex.Engineering.DCA.Fitting.Segmentation;

/// <summary>
/// Detects segment boundaries at significant rate increases.
/// Unexpected increases may indicate data quality issues or operational changes.
/// </summary>
public sealed class RateJumpDetector : ISegmentBoundaryDetector
{
 /// <summary>
 /// Gets the minimum fractional increase to qualify as a boundary.
 /// </summary>
 public double MinIncreasePercent { get; }

 /// <summary>
 /// Gets the minimum absolute increase to qualify as a boundary.
 /// </summary>
 public double MinAbsoluteIncrease { get; }

 /// <summary>
 /// Gets the number of points to look ahead for confirming the increase.
 /// </summary>
 public int LookAhead { get; }

 /// <inheritdoc />
 public string Name => "RateJump";

 /// <summary>
 /// Create a rate jump detector with the specified thresholds.
 /// </summary>
 /// <param name="minIncreasePercent">Minimum fractional increase to qualify as a boundary. Default is 0.5 (50%).</param>
 /// <param name="minAbsoluteIncrease">Minimum absolute increase to qualify as a boundary. Default is 0.</param>
 /// <param name="lookAhead">Number of points to look ahead for confirmation. Default is 3.</param>
 public RateJumpDetector(double minIncreasePercent = 0.5, double minAbsoluteIncrease = 0.0, int lookAhead = 3)
 {
  // Zero is allowed, meaning any non-negative rise can qualify, subject to the absolute and
  // sustain checks.
  if (minIncreasePercent < 0)
   throw new ArgumentException("Increase percent must be non-negative.", nameof(minIncreasePercent));
  MinIncreasePercent = minIncreasePercent;
  MinAbsoluteIncrease = minAbsoluteIncrease;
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
   double increase = currentRate - prevRate;
   double increasePercent = increase / prevRate;

   // Example: with 0.5, a step from 100 to 160 is a 60% rise. It counts only if it also meets
   // MinAbsoluteIncrease and every window point exceeds 100 * 1.25 = 125.
   if (increasePercent >= MinIncreasePercent &&
       increase >= MinAbsoluteIncrease &&
       IsSustainedIncrease(rate, i, prevRate))
   {
    boundaries.Add(i); // Boundary at the jump point
   }
  }

  return [.. boundaries];
 }

 private bool IsSustainedIncrease(IReadOnlyList<double> rate, int index, double baseline)
 {
  // The window includes the jump point and is cut at the end of the data. The required count
  // shrinks to match, so late jumps need only the remaining points.
  int end = Math.Min(index + LookAhead, rate.Count);
  int increaseCount = 0;

  for (int i = index; i < end; i++)
  {
   if (rate[i] > baseline * (1.0 + MinIncreasePercent * 0.5))
   {
    increaseCount++;
   }
  }

  int required = Math.Min(LookAhead, end - index);
  return increaseCount >= required;
 }
}
