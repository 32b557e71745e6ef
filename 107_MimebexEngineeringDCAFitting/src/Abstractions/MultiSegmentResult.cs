namespace Mimebex.Engineering.DCA.Fitting.Abstractions;

/// <summary>
/// Represents the results of multi-segment curve fitting on a time series.
/// Contains each segment's boundaries, fit results, and a combined rate function.
/// </summary>
public record MultiSegmentResult
{
  /// <summary>
  /// List of segments, ordered from earliest to latest in time.
  /// </summary>
  public required IReadOnlyList<Segment> Segments { get; init; }

  /// <summary>
  /// Indices of the boundary points where segments are split.
  /// Length is one less than Segments.Count (N-1 boundaries for N segments).
  /// Each boundary index indicates the last point of segment i and first point of segment i+1.
  /// </summary>
  public required int[] BoundaryIndices { get; init; }

  /// <summary>
  /// Overall R² reported by the multi-segment fit.
  /// Consumers read this one number rather than each re-deriving R² differently.
  /// </summary>
  public required double OverallRSquared { get; init; }

  /// <summary>
  /// Total number of segments.
  /// </summary>
  public int SegmentCount => Segments.Count;

  /// <summary>
  /// Total number of points across all segments.
  /// </summary>
  public int TotalPointCount => Segments.Sum(s => s.PointCount);

  /// <summary>
  /// Combined estimated ultimate recovery (EUR) from sum of all segments.
  /// </summary>
  public double TotalEur => Segments.Sum(s => s.SegmentEur);

  /// <summary>
  /// Returns the segment containing the given time, or null if time is outside all segments.
  /// </summary>
  /// <param name="time">Time value to look up.</param>
  /// <returns>Segment containing the time, or null.</returns>
  public Segment? GetSegmentAtTime(double time)
  {
    // A linear scan where the first match wins, so the result relies on Segments being in time
    // order. Times in gaps between segments return null.
    return Segments.FirstOrDefault(s => time >= s.StartTime && time <= s.EndTime);
  }

  /// <summary>
  /// Returns the segment containing the given index, or null if index is out of range.
  /// </summary>
  /// <param name="index">Point index to look up.</param>
  /// <returns>Segment containing the index, or null.</returns>
  public Segment? GetSegmentAtIndex(int index)
  {
    // EndIndex is exclusive here, while EndTime is inclusive in the time lookup.
    return Segments.FirstOrDefault(s => index >= s.StartIndex && index < s.EndIndex);
  }

  /// <summary>
  /// Computes the combined rate function at a given time by delegating to the
  /// appropriate segment's Rate. Times after the last segment are extrapolated
  /// from the last segment; other times outside all segments return 0.
  ///
  /// GetSegmentAtTime's inclusive boundary test assigns an exact shared-boundary
  /// time to the earlier segment, since segments are ordered and the first match wins.
  /// </summary>
  /// <param name="time">Time value to evaluate at.</param>
  public double Rate(double time)
  {
    var segment = GetSegmentAtTime(time);
    if (segment is null)
    {
      // Without this check, Segments[^1] below would throw on an empty list.
      if (Segments.Count == 0)
      {
        return 0.0;
      }

      // Outside all segments - return 0 or extrapolate from last segment
      var last = Segments[^1];
      // Only times after the last segment are extrapolated. Times before the first segment and
      // times in gaps return 0.
      if (time > last.EndTime)
      {
        return last.Rate(time);
      }

      return 0.0;
    }

    return segment.Rate(time);
  }

  /// <summary>
  /// Represents an empty result with no segments.
  /// </summary>
  public static MultiSegmentResult Empty => new()
  {
    Segments = [],
    BoundaryIndices = [],
    OverallRSquared = 0.0,
  };

  /// <summary>
  /// Creates a result with a single segment for compatibility.
  /// </summary>
  public static MultiSegmentResult SingleSegment(Segment segment)
  {
    // One segment means no boundaries, and the overall R² is taken directly from that segment's
    // fit.
    return new MultiSegmentResult
    {
      Segments = [segment],
      BoundaryIndices = [],
      OverallRSquared = segment.FitResult.RSquared,
    };
  }
}
