using Mimebex.Engineering.DCA.DeclineModels;

namespace Mimebex.Engineering.DCA.Fitting.Abstractions;

/// <summary>
/// One fitted segment of a multi-segment decline: its point range, its time span and its model.
/// The model's clock starts at the segment's start time.
/// </summary>
public record Segment
{
  /// <summary>Index of the first point of the segment.</summary>
  public required int StartIndex { get; init; }

  /// <summary>Index one past the last point of the segment (exclusive).</summary>
  public required int EndIndex { get; init; }

  /// <summary>Time of the first point.</summary>
  public required double StartTime { get; init; }

  /// <summary>Time of the last point.</summary>
  public required double EndTime { get; init; }

  /// <summary>The decline fitted to the segment, on the segment's own clock.</summary>
  public required DeclineModelBase Model { get; init; }

  /// <summary>The fit that produced <see cref="Model"/>.</summary>
  public required FitResult FitResult { get; init; }

  /// <summary>Estimated ultimate recovery attributed to the segment.</summary>
  public double SegmentEur { get; init; }

  /// <summary>Number of points in the segment.</summary>
  public int PointCount => EndIndex - StartIndex;

  /// <summary>
  /// The segment's rate at a time on the overall clock.
  /// </summary>
  public double Rate(double time) => Model.Rate(Math.Max(0.0, time - StartTime));
}
