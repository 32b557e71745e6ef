using Mimebex.Engineering.DCA.Fitting.Abstractions;

namespace Mimebex.Engineering.DCA.Fitting.Segmentation;

/// <summary>
/// Detects segment boundaries at operational events such as well shut-in, workovers, or chokes.
/// </summary>
public sealed class OperationalEventDetector : ISegmentBoundaryDetector
{
 /// <summary>
 /// Gets the event types that trigger segment boundaries.
 /// </summary>
 public IReadOnlySet<OperationalEventType> BoundaryEventTypes { get; }

 /// <summary>
 /// Gets the maximum time tolerance for matching event to data point.
 /// </summary>
 public double MaxTimeTolerance { get; }

 /// <inheritdoc />
 public string Name => "OperationalEvent";

 /// <summary>
 /// Create an operational event detector with the specified event types.
 /// </summary>
 /// <param name="boundaryEventTypes">Event types to use as boundaries. If null, all event types are used.</param>
 /// <param name="maxTimeTolerance">Maximum time tolerance for matching events to data points.</param>
 public OperationalEventDetector(
  IEnumerable<OperationalEventType>? boundaryEventTypes = null,
  double maxTimeTolerance = 1.0)
 {
  // Null selects every enum value. An empty sequence selects none, so nothing is ever detected.
  BoundaryEventTypes = boundaryEventTypes?.ToHashSet()
   ?? [.. Enum.GetValues<OperationalEventType>()];
  MaxTimeTolerance = maxTimeTolerance;
 }

 /// <inheritdoc />
 public int[] DetectBoundaries(
  IReadOnlyList<double> time,
  IReadOnlyList<double> rate,
  IReadOnlyList<OperationalEvent>? operationalEvents = null)
 {
  if (operationalEvents == null || operationalEvents.Count == 0)
   return [];

  List<int> boundaries = [];

  foreach (OperationalEvent evt in operationalEvents)
  {
   if (!BoundaryEventTypes.Contains(evt.Type))
    continue;

   // Find closest index to event time
   int closestIdx = FindClosestIndex(time, evt.Time);
   // Index 0 is never reported, because a boundary at the first sample would split nothing. An
   // empty time list also yields 0 and is rejected here.
   if (closestIdx > 0 && closestIdx < time.Count &&
       Math.Abs(time[closestIdx] - evt.Time) <= MaxTimeTolerance)
   {
    // Several events matching the same sample give one boundary. The output is sorted because
    // events may arrive in any order.
    if (!boundaries.Contains(closestIdx))
     boundaries.Add(closestIdx);
   }
  }

  return [.. boundaries.OrderBy(b => b)];
 }

 /// <summary>
 /// This is a linear scan, so time need not be sorted. Ties keep the earliest index because the
 /// comparison is strict.
 /// </summary>
 private static int FindClosestIndex(IReadOnlyList<double> time, double targetTime)
 {
  int best = 0;
  double bestDist = double.MaxValue;

  for (int i = 0; i < time.Count; i++)
  {
   double dist = Math.Abs(time[i] - targetTime);
   if (dist < bestDist)
   {
    bestDist = dist;
    best = i;
   }
  }

  return best;
 }
}
