using Mimebex.Eclipse.IO.Summary.Services;

namespace Mimebex.Eclipse.IO.Natives;

/// <summary>
/// Reads a run's summary results (.SMSPEC/.FSMSPEC and their .UNSMRY/.FUNSMRY) for callers that
/// ask by path: the vectors it lists, their series, and their statistics.
/// </summary>
public interface ISimSummaryService
{
    SimVectorListResult ListVectors(string path, string filter, int limit, CancellationToken ct);

    SimVectorSeriesResult GetVectors(string path, IReadOnlyList<string> vectorSpecs, int maxPoints, SimVectorWindow window, CancellationToken ct);

    SimVectorStatsResult GetVectorStats(string path, IReadOnlyList<string> vectorSpecs, CancellationToken ct);
}

/// <summary>The vectors of a run, as listed by <see cref="ISimSummaryService.ListVectors"/>.</summary>
public sealed class SimVectorListResult
{
    public string File { get; init; }
    public string StartDate { get; init; }
    public int[] GridDimensions { get; init; }
    public int DataPoints { get; init; }
    public int VectorCount { get; init; }
    public int? TotalVectorCount { get; init; }
    public string Filter { get; init; }
    public IReadOnlyList<string> Closest { get; init; }
    public bool Truncated { get; init; }
    public List<SimVectorInfo> Vectors { get; init; }
}

/// <summary>One listed vector's metadata.</summary>
public sealed class SimVectorInfo
{
    public string Name { get; init; }
    public string Identifier { get; init; }
    public string Unit { get; init; }
    public int? Num { get; init; }
}

/// <summary>The series read by <see cref="ISimSummaryService.GetVectors"/>.</summary>
public sealed class SimVectorSeriesResult
{
    public string StartDate { get; init; }
    public SimVectorWindowSpan Window { get; init; }
    public List<SimVectorSeries> Vectors { get; init; }
    public IReadOnlyList<string> Unmatched { get; init; }
    public string Note { get; init; }
}

/// <summary>The part of the run a window kept: TIME bounds and step counts.</summary>
public sealed class SimVectorWindowSpan
{
    public double? From { get; init; }
    public double? To { get; init; }
    public int Steps { get; init; }
    public int RunSteps { get; init; }
}

/// <summary>One vector's values, thinned to the points asked for.</summary>
public sealed class SimVectorSeries
{
    public string Name { get; init; }
    public string Identifier { get; init; }
    public string Unit { get; init; }
    public int? Num { get; init; }
    public double[] Data { get; init; }
    public bool Downsampled { get; init; }
    public int? OriginalPoints { get; init; }
}

/// <summary>The statistics read by <see cref="ISimSummaryService.GetVectorStats"/>.</summary>
public sealed class SimVectorStatsResult
{
    public List<SimVectorStats> Vectors { get; init; }
    public IReadOnlyList<string> Unmatched { get; init; }
    public string Note { get; init; }
}

/// <summary>One vector's statistics.</summary>
public sealed class SimVectorStats
{
    public string Name { get; init; }
    public string Identifier { get; init; }
    public string Unit { get; init; }
    public int? Num { get; init; }
    public int Count { get; init; }
    public double Min { get; init; }
    public double Max { get; init; }
    public double Mean { get; init; }
    public double Median { get; init; }
    public double StdDev { get; init; }
    public double P10 { get; init; }
    public double P50 { get; init; }
    public double P90 { get; init; }
    public double Last { get; init; }
}
