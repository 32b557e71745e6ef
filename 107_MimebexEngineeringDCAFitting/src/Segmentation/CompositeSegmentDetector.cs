using Mimebex.Engineering.DCA.Fitting.Abstractions;

namespace Mimebex.Engineering.DCA.Fitting.Segmentation;

/// <summary>
/// Composite detector that combines multiple detectors.
/// Returns union of all detected boundaries.
/// </summary>
public sealed class CompositeSegmentDetector : ISegmentBoundaryDetector
{
 private readonly List<ISegmentBoundaryDetector> _detectors = [];

 /// <inheritdoc />
 public string Name => "Composite";

 /// <summary>
 /// Gets the minimum distance between detected boundaries.
 /// Boundaries closer than this are merged.
 /// </summary>
 public int MinBoundaryDistance { get; set; } = 5;

 /// <summary>
 /// Create a composite detector with specified sub-detectors.
 /// </summary>
 /// <param name="detectors">The detectors to combine.</param>
 public CompositeSegmentDetector(params ISegmentBoundaryDetector[] detectors)
 {
  _detectors.AddRange(detectors);
 }

 /// <summary>
 /// Add a detector to the composite.
 /// </summary>
 /// <param name="detector">The detector to add.</param>
 /// <returns>This detector for chaining.</returns>
 public CompositeSegmentDetector Add(ISegmentBoundaryDetector detector)
 {
  _detectors.Add(detector);
  return this;
 }

 /// <inheritdoc />
 public int[] DetectBoundaries(
  IReadOnlyList<double> time,
  IReadOnlyList<double> rate,
  IReadOnlyList<OperationalEvent>? operationalEvents = null)
 {
  if (_detectors.Count == 0)
   return [];

  // The set drops exact duplicates when several detectors report the same index.
  HashSet<int> allBoundaries = [];

  foreach (ISegmentBoundaryDetector detector in _detectors)
  {
   int[] detected = detector.DetectBoundaries(time, rate, operationalEvents);
   foreach (int boundary in detected)
    allBoundaries.Add(boundary);
  }

  // Sort and filter boundaries that are too close together
  List<int> sorted = [.. allBoundaries.OrderBy(b => b)];
  List<int> filtered = [];

  foreach (int boundary in sorted)
  {
   // Each boundary is compared with the last one kept, not the last one seen, so the earliest of a
   // close group survives. Example: with distance 5, boundaries 0, 4 and 8 keep 0 and 8.
   if (filtered.Count == 0 || boundary - filtered[^1] >= MinBoundaryDistance)
    filtered.Add(boundary);
  }

  return [.. filtered];
 }

 /// <summary>
 /// Create a composite detector configured for typical production data.
 /// Includes operational event, rate jump, and gap detection.
 /// </summary>
 /// <returns>A preconfigured composite detector.</returns>
 public static CompositeSegmentDetector CreateProductionDataDetector()
 {
  // This preset splits on any event type, sustained rises of at least 50%, and time steps of 30 or
  // more. Boundaries closer than 10 indices are then merged.
  return new CompositeSegmentDetector(
   new OperationalEventDetector(),
   new RateJumpDetector(minIncreasePercent: 0.5),
   new GapDetector(minGap: 30.0)
  )
  {
   MinBoundaryDistance = 10
  };
 }
}
