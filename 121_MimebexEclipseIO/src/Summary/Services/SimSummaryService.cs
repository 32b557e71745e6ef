/*
 * Answers three read requests against a simulation run's summary output: a listing of vectors
 * built from the spec metadata, time series for chosen vectors, and per-vector statistics. Each
 * public method checks that the path exists and opens the data with a fresh SummaryReader. Each
 * one throws InvalidOperationException when nothing usable comes back. Series and statistics
 * requests pass the caller's specs through MatchRequested, which builds a de-duplicated list of
 * vectors and records every miss with a note for the response. Series may be cut to a window that
 * ResolveWindow resolves against the TIME vector, and BuildSeries then thins each one to at most
 * maxPoints values.
 */
using System.Globalization;
using Mimebex.Eclipse.IO;
using Mimebex.Eclipse.IO.Natives;

namespace Mimebex.Eclipse.IO.Summary.Services;

/// <summary>
/// Live <see cref="ISimSummaryService"/>. No GUI object and no cache: each call opens the run's
/// SMSPEC/FSMSPEC (and, for series, the .UNSMRY/.FUNSMRY), discovering the vectors from the spec
/// metadata and loading only the requested ones.
/// </summary>
public sealed partial class SimSummaryService : ISimSummaryService
{
  public SimVectorListResult ListVectors(string path, string filter, int limit, CancellationToken ct)
  {
    // Checked before any file is touched, so a zero or negative limit fails even when the path is
    // also missing.
    if (limit <= 0)
      throw new ArgumentException("limit must be positive");

    var resolved = ResolveDataFilePath(path) ?? throw new FileNotFoundException($"File not found: {path}");
    var summaryReader = new SummaryReader();
    var specFile = summaryReader.GetSpecFile(new FileInfo(resolved));
    if (specFile == null || !specFile.Exists)
      throw new InvalidOperationException("No result spec file (.SMSPEC/.FSMSPEC) found");

    // The step count is passed through unchanged as DataPoints in the result.
    var (discovered, dataPoints) = summaryReader.GetListableSpecMetaWithStepCount(specFile);
    if (discovered == null || discovered.Count == 0)
      throw new InvalidOperationException("No result vectors found");

    // Only the first discovered entry is read for the start date and grid dimensions, so both
    // reflect that one vector's metadata.
    var first = discovered[0];
    var startDate = IsoStartDate(first);
    var dims = new[] { first.DivX, first.DivY, first.DivZ };

    // The grid dimensions go to the filter parser, and a null result means no filter, so every
    // discovered vector is listed.
    var parsed = SummaryVectorFilter.Parse(filter, dims);
    var totalVectors = discovered.Count;
    var filtered = parsed == null
      ? discovered
      : discovered.Where(v => parsed.Matches(v.Name, v.Identifier, Qualifier(v))).ToList();

    // Example: 120 matches with limit 50 gives Truncated true and 50 listed entries, while
    // VectorCount still reports 120.
    var truncated = filtered.Count > limit;
    IEnumerable<SummaryVectorMeta> page = truncated ? filtered.Take(limit) : filtered;

    // TotalVectorCount and Filter are set only when a filter was applied. Closest offers up to
    // five near names only when a filter matched nothing.
    return new SimVectorListResult
    {
      File = Path.GetFileName(resolved),
      StartDate = startDate,
      GridDimensions = dims,
      DataPoints = dataPoints,
      VectorCount = filtered.Count,
      TotalVectorCount = parsed == null ? null : totalVectors,
      Filter = parsed == null ? null : string.Join(",", parsed.Terms),
      Closest = parsed != null && filtered.Count == 0
        ? parsed.Closest(discovered.Select(v => (v.Name, v.Identifier)), 5)
        : null,
      Truncated = truncated,
      Vectors = page.Select(v => new SimVectorInfo
      {
        Name = v.Name?.Trim(),
        Identifier = v.Identifier?.Trim(),
        Unit = v.Unit?.Trim(),
        Num = Qualifier(v),
      }).ToList(),
    };
  }

  public SimVectorSeriesResult GetVectors(
    string path,
    IReadOnlyList<string> vectorSpecs,
    int maxPoints,
    SimVectorWindow window,
    CancellationToken ct)
  {
    var resolved = ResolveDataFilePath(path) ?? throw new FileNotFoundException($"File not found: {path}");
    var summaryReader = new SummaryReader();
    var vectors = summaryReader.LoadDatasetCleanedOutput(resolved);
    if (vectors == null || vectors.Count == 0)
      throw new InvalidOperationException("No result vectors found");

    // Clamped rather than rejected, because Downsample needs two slots to keep both the first and
    // the last value.
    if (maxPoints < 2)
      maxPoints = 2;

    // Found by trimmed, case-insensitive name. It may be null, and then the series list starts
    // with the first requested vector.
    var time = vectors.FirstOrDefault(v => string.Equals(
      v.Meta.Name?.Trim(), SummaryVectorNames.Time, StringComparison.OrdinalIgnoreCase));

    // skipTime stops an explicitly requested TIME from appearing twice, since it is put first
    // below whenever the run has it.
    var requested = MatchRequested(vectors, vectorSpecs, skipTime: true);
    if (requested.Matches.Count == 0)
      throw new InvalidOperationException(NoMatch(requested));

    // TIME rides along on every .UNSMRY, so a window needs it -- as do its dates, which are its
    // TIME axis turned into calendar days.
    var selected = new List<SummaryVector>();
    if (time != null)
      selected.Add(time);
    selected.AddRange(requested.Matches);

    // With no window, every selected series is returned in full, subject only to downsampling.
    if (window == null || window.IsEmpty)
    {
      return new SimVectorSeriesResult
      {
        StartDate = IsoStartDate(selected[0].Meta),
        Vectors = selected.Select(v => BuildSeries(v, maxPoints, null)).ToList(),
        Unmatched = requested.Unmatched,
        Note = requested.Note,
      };
    }

    var axis = time?.Data;
    // The run's step count is taken from the first selected series, which is TIME when the run has
    // it.
    var runSteps = selected[0].Data?.Length ?? 0;
    // The range is a start index and a length into the step arrays. From and To report the TIME
    // values at its first and last step, or null when the range is empty or there is no TIME axis.
    var range = ResolveWindow(window, axis, StartDateOf(selected[0].Meta), runSteps);

    return new SimVectorSeriesResult
    {
      StartDate = IsoStartDate(selected[0].Meta),
      Window = new SimVectorWindowSpan
      {
        From = axis != null && range.length != 0 ? Math.Round(axis[range.start], 6) : null,
        To = axis != null && range.length != 0 ? Math.Round(axis[range.start + range.length - 1], 6) : null,
        Steps = range.length,
        RunSteps = runSteps,
      },
      Vectors = selected.Select(v => BuildSeries(v, maxPoints, range)).ToList(),
      Unmatched = requested.Unmatched,
      Note = requested.Note,
    };
  }

  public SimVectorStatsResult GetVectorStats(
    string path,
    IReadOnlyList<string> vectorSpecs,
    CancellationToken ct)
  {
    var resolved = ResolveDataFilePath(path) ?? throw new FileNotFoundException($"File not found: {path}");
    var summaryReader = new SummaryReader();
    var vectors = summaryReader.LoadDatasetCleanedOutput(resolved);
    if (vectors == null || vectors.Count == 0)
      throw new InvalidOperationException("No result vectors found");

    // Here TIME is a valid request, so its statistics are returned like those of any other vector.
    var requested = MatchRequested(vectors, vectorSpecs, skipTime: false);
    var results = new List<SimVectorStats>();
    foreach (var vector in requested.Matches)
    {
      // A vector for which Compute returns null is left out without being recorded as unmatched;
      // the call fails only when every match is dropped.
      var summary = SummaryVectorStatistics.Compute(vector);
      if (summary == null)
        continue;

      results.Add(new SimVectorStats
      {
        Name = vector.Meta.Name?.Trim(),
        Identifier = vector.Meta.Identifier?.Trim(),
        Unit = vector.Meta.Unit?.Trim(),
        Num = Qualifier(vector.Meta),
        Count = summary.Count,
        Min = Math.Round(summary.Min, 6),
        Max = Math.Round(summary.Max, 6),
        Mean = Math.Round(summary.Mean, 6),
        Median = Math.Round(summary.Median, 6),
        StdDev = Math.Round(summary.StdDev, 6),
        P10 = Math.Round(summary.P10, 6),
        P50 = Math.Round(summary.P50, 6),
        P90 = Math.Round(summary.P90, 6),
        Last = Math.Round(summary.Last, 6),
      });
    }

    if (results.Count == 0)
      throw new InvalidOperationException(NoMatch(requested));

    return new SimVectorStatsResult { Vectors = results, Unmatched = requested.Unmatched, Note = requested.Note };
  }

  /// <summary>
  /// The result of matching caller-written specs against a run's vectors, kept together so the two
  /// bad-input callers -- <see cref="GetVectors"/> and <see cref="GetVectorStats"/> -- cannot drift
  /// apart on what counts as unmatched or how the vectors are de-duplicated.
  /// </summary>
  private sealed class Requested
  {
    /// <summary>
    /// Vectors in order of their first match, each appearing once.
    /// </summary>
    public List<SummaryVector> Matches { get; } = new();

    /// <summary>
    /// The specs as the caller wrote them that nothing matched, verbatim, in request order.
    /// Null when every spec matched, so the field is omitted from the response outright.
    /// </summary>
    public IReadOnlyList<string> Unmatched => _unmatched.Count == 0 ? null : _unmatched;
    private readonly List<string> _unmatched = new();
    private readonly List<string> _notes = new();

    public string Note => _notes.Count == 0 ? null : string.Join(" ", _notes);
    public void Miss(string written, string note) { _unmatched.Add(written); _notes.Add(note); }
  }

  private static Requested MatchRequested(
    IReadOnlyList<SummaryVector> vectors,
    IReadOnlyList<string> specs,
    bool skipTime)
  {
    var result = new Requested();
    // A vector matched by more than one spec is added once, at the position of its first match.
    var seen = new HashSet<SummaryVector>();
    if (specs == null)
      return result;

    // An unmatched spec is never dropped silently: every gap lands in Unmatched, with a note
    // saying why.
    foreach (var raw in specs)
    {
      // Blank entries are ignored outright and never reach Unmatched.
      if (string.IsNullOrWhiteSpace(raw)) continue;

      var spec = raw.Trim();
      if (!SummaryVectorSelector.TryParse(spec, out var parsed))
      {
        result.Miss(spec, SummaryVectorSelector.ExplainMiss(vectors, spec));
        continue;
      }

      // A TIME spec is skipped here without a miss, because GetVectors adds TIME on its own.
      if (skipTime && string.Equals(parsed.Name, SummaryVectorNames.Time, StringComparison.OrdinalIgnoreCase))
        continue;

      var candidates = SummaryVectorSelector.Resolve(vectors, parsed);
      if (candidates.Count == 0)
      {
        result.Miss(spec, SummaryVectorSelector.ExplainMiss(vectors, spec));
        continue;
      }

      foreach (var vector in candidates)
      {
        if (seen.Add(vector))
          result.Matches.Add(vector);
      }
    }

    return result;
  }

  /// <summary>
  /// Example: notes "A." and "B." give the fixed message followed by " A. B.".
  /// </summary>
  private static string NoMatch(Requested requested)
  {
    var note = requested.Note == null ? string.Empty : " " + requested.Note;
    return "No matching vectors found for the specified names/identifiers." + note;
  }

  /// <summary>
  /// Returns null for a missing file, and every caller turns that into FileNotFoundException naming
  /// the path as given.
  /// </summary>
  private static string ResolveDataFilePath(string path)
  {
    if (!File.Exists(path))
      return null!;

    return path;
  }

  /// <summary>
  /// Picks evenly spaced source indices and always keeps the first and last value. Example: 10
  /// values into 4 points gives i=1 → round(9/3)=3 and i=2 → round(18/3)=6, so indices 0, 3, 6 and
  /// 9 are kept.
  /// </summary>
  public static float[] Downsample(float[] data, int maxPoints)
  {
    // The input array is returned as is when it already fits, or when maxPoints is below two,
    // since the endpoints alone need two slots.
    if (data.Length <= maxPoints || maxPoints < 2)
      return data;

    var result = new float[maxPoints];
    result[0] = data[0];
    result[maxPoints - 1] = data[^1];

    for (int i = 1; i < maxPoints - 1; i++)
    {
      int sourceIndex = (int)Math.Round((double)i * (data.Length - 1) / (maxPoints - 1));
      result[i] = data[sourceIndex];
    }

    return result;
  }

  /// <summary>
  /// A calendar date as the TIME axis sees it: days since <paramref name="startDate"/>, which
  /// is the run's START anchored at midnight. Null for an open bound.
  ///
  /// Throws when a date is given and the run carries no start date.
  /// </summary>
  private static double? DaysSinceStart(DateTime? date, DateTime? startDate, string bound)
  {
    // An open bound stays null, and the start date is required only once a date bound is actually
    // given.
    if (date == null)
      return null;

    if (startDate == null)
      throw new InvalidOperationException(
        $"The run carries no start date, so {bound} cannot be placed on its TIME axis as a date; give it as a TIME in days.");

    // Example: a bound of 2016-01-11 against a start of 2016-01-01 gives 10.0 days.
    return (date.Value - startDate.Value).TotalDays;
  }

  /// <summary>
  /// Builds the explanation for a window that catches no step, from the requested bounds and the
  /// run's TIME span. time must not be null, and dates are added only when the run has a start
  /// date.
  /// </summary>
  private static string EmptyWindow(double? from, double? to, float[] time, DateTime? startDate)
  {
    var bound = $"from {(from == null ? "the start" : "TIME " + Days(from.Value))} to {(to == null ? "the end" : "TIME " + Days(to.Value))}";
    if (time.Length == 0)
      return $"No timestep falls in the window ({bound}): the run has none.";

    var span = $"TIME {Days(time[0])} to {Days(time[^1])} days";
    if (startDate != null)
      span += $" ({Date(startDate.Value, time[0])} to {Date(startDate.Value, time[^1])})";

    return $"No timestep falls in the window ({bound}). The run spans {span}, {time.Length} timesteps.";
  }

  /// <summary>
  /// Prints up to three decimals in the invariant culture, so 30.5 prints as 30.5 and 10 as 10.
  /// </summary>
  private static string Days(double days) => days.ToString("0.###", CultureInfo.InvariantCulture);
  private static string Date(DateTime start, float days) => start.AddDays(days).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

  private static SimVectorSeries BuildSeries(SummaryVector vector, int maxPoints, (int start, int length)? range)
  {
    var data = vector.Data ?? Array.Empty<float>();
    // The slice is clamped to the data. With 100 values, start 90 and length 20 yields the last
    // 10, and a start at or beyond the end yields an empty series.
    if (range is (var start, var length))
      data = data.Length <= start ? Array.Empty<float>() : data.AsSpan(start, Math.Min(length, data.Length - start)).ToArray();

    var originalCount = data.Length;

    var downsampled = false;
    float[] sampled;
    // OriginalPoints is set only when thinning happened, and it records the count after windowing
    // but before downsampling.
    if (data.Length > maxPoints)
    {
      sampled = Downsample(data, maxPoints);
      downsampled = true;
    }
    else
    {
      sampled = data;
    }

    return new SimVectorSeries
    {
      Name = vector.Meta.Name?.Trim(),
      Identifier = vector.Meta.Identifier?.Trim(),
      Unit = vector.Meta.Unit?.Trim(),
      Num = Qualifier(vector.Meta),
      Data = sampled.Select(v => Math.Round(v, 6)).ToArray(),
      Downsampled = downsampled,
      OriginalPoints = downsampled ? originalCount : null,
    };
  }

  /// <summary>
  /// A zero qualifier becomes null, so it is omitted for vectors that carry none.
  /// </summary>
  private static int? Qualifier(SummaryVectorMeta meta) =>
    meta != null && meta.Num != 0 ? meta.Num : null;

  /// <summary>
  /// Returns an empty string, not null, when the run has no valid start date.
  /// </summary>
  private static string IsoStartDate(SummaryVectorMeta meta) =>
    StartDateOf(meta)?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) ?? string.Empty;

  private static DateTime? StartDateOf(SummaryVectorMeta meta)
  {
    if (meta == null || meta.StartYear <= 0 || meta.StartMonth is < 1 or > 12)
      return null;

    // Rejects impossible days: 2015-02-29 gives null because February 2015 has 28 days, so the
    // DateTime constructor is never handed an invalid date.
    return meta.StartDay >= 1 && meta.StartDay <= DateTime.DaysInMonth(meta.StartYear, meta.StartMonth)
      ? new DateTime(meta.StartYear, meta.StartMonth, meta.StartDay)
      : null;
  }
}
