namespace Mimebex.Engineering.DCA.Fitting.Abstractions;

/// <summary>
/// Finds the indices at which a production history splits into separate decline segments.
/// </summary>
public interface ISegmentBoundaryDetector
{
  /// <summary>
  /// Short name of the detector.
  /// </summary>
  string Name { get; }

  /// <summary>
  /// Indices of the first point of each new segment, ascending.
  /// </summary>
  int[] DetectBoundaries(IReadOnlyList<double> time, IReadOnlyList<double> rate, IReadOnlyList<OperationalEvent>? operationalEvents = null);
}
