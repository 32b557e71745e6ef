using System.Text.RegularExpressions;
using Mimebex.Eclipse.IO;

namespace Mimebex.Eclipse.IO.Restart;

/// <summary>
/// Reads Eclipse restart files whose arrays are grouped in per-report-step blocks.
/// Unified files keep every step in one file, each step block starting with a SEQNUM
/// keyword. Given a non-unified .XNNNN or .FNNNN file, the sibling part files with the
/// same name and letter are discovered and opened too (in step order), so all report
/// steps are read as a single collection; a part without SEQNUM takes its step from
/// the extension.
/// </summary>
public sealed partial class ERestartReader: IDisposable
{
   /// <summary>
   /// These are zero-based positions of day, month and year in INTEHEAD.
   /// </summary>
   private const int InteHeadDay   = 64;
   private const int InteHeadMonth = 65;
   private const int InteHeadYear  = 66;

   /// <summary>The part files of the restart set, in increasing step order for
   /// .XNNNN/.FNNNN parts, or the single given file otherwise.</summary>
   public IReadOnlyList<string> Files { get; }

   /// <summary>The report step numbers contained in the file, in step order.</summary>
   public IReadOnlyList<int> ReportStepNumbers =>
      _steps.Select(s => s.StepNumber).ToList();

   /// <summary>The report step numbers, dates and simulation days, in step order.</summary>
   public IReadOnlyList<ReportStep> ReportSteps => _reportSteps;

   /// <summary>Number of report steps in the file.</summary>
   public int ReportStepCount => _steps.Count;

   public ERestartReader(string filePath)
   {
      // If any part fails to open or index, the readers opened so far are disposed before the
      // exception propagates.
      try
      {
         var parts = StepFiles(filePath);
         // The loop index is both the position in _readers and the Reader value stored in each
         // step, so the two must stay aligned.
         for (var reader = 0; reader < parts.Count; reader++)
         {
            var file = new EclipseFileReader(parts[reader]);
            _readers.Add(file);
            _steps.AddRange(BuildStepIndex(file, reader, parts[reader]));
         }

         // Steps from all parts are merged and sorted by number. When two blocks share a number,
         // lookups use whichever sorts first.
         _steps.Sort((a, b) => a.StepNumber.CompareTo(b.StepNumber));
         Files = parts;
         // Report steps are built after the sort so they come out in step order. Building them
         // reads INTEHEAD and DOUBHEAD from every part, so the streams are released only
         // afterwards.
         _reportSteps = BuildReportSteps();

         if (_readers.Count > 1)
         {
            // With several part files, close the streams left open by indexing;
            // parts are reopened one at a time when read.
            foreach (var file in _readers)
               file.ReleaseStreams();
            // After the release no part is active, so the next Activate has nothing to close.
            _active = -1;
         }
      }
      catch
      {
         Dispose();
         throw;
      }
   }

   public bool HasReportStep(int step) =>
      _steps.Any(s => s.StepNumber == step);

   /// <summary>All unique keyword names present in a report step, in file order.</summary>
   public IReadOnlyList<string> GetArrayNames(int step)
   {
      var info = GetStepInfo(step);
      return _readers[info.Reader].Headers
         .Skip(info.StartIndex)
         .Take(info.EndIndex - info.StartIndex)
         .Select(h => h.Keyword)
         .Distinct()
         .ToList();
   }

   /// <summary>Headers present in a report step, in file order, with duplicate keywords removed.</summary>
   public IReadOnlyList<EclipseArrayHeader> GetArrayHeaders(int step)
   {
      var info = GetStepInfo(step);
      var all  = _readers[info.Reader].Headers;
      // Keywords are compared ordinally. Only the first header of each keyword is kept, so later
      // duplicates in the step are hidden.
      var seen = new HashSet<string>(StringComparer.Ordinal);

      var result = new List<EclipseArrayHeader>();
      for (var i = info.StartIndex; i < info.EndIndex; i++)
      {
         if (seen.Add(all[i].Keyword))
            result.Add(all[i]);
      }

      return result;
   }

   /// <summary>Gets the real (REAL, float) data for an array in a report step by keyword name.</summary>
   public float[] GetRealData(string name, int step)
   {
      var (file, index) = FindArray(name, step);
      return file.GetRealArray(index);
   }

   /// <summary>Gets the integer (INTE) data for an array in a report step by keyword name.</summary>
   public int[] GetInteData(string name, int step)
   {
      var (file, index) = FindArray(name, step);
      return file.GetInteArray(index);
   }

   /// <summary>Gets the double precision (DOUB) data for an array in a report step by keyword name.</summary>
   public double[] GetDoubData(string name, int step)
   {
      var (file, index) = FindArray(name, step);
      return file.GetDoubArray(index);
   }

   /// <summary>Gets the character (CHAR, 8 chars per element) data for an array in a report step by keyword name.</summary>
   public string[] GetCharData(string name, int step)
   {
      var (file, index) = FindArray(name, step);
      return file.GetCharArray(index);
   }

   /// <summary>Clears the array cache of all part files.</summary>
   public void ClearCache()
   {
      foreach (var file in _readers)
         file.ClearCache();
   }

   /// <summary>All arrays currently cached across part files.</summary>
   public IReadOnlyList<EclipseArrayHeader> HeldArrays =>
      [.. _readers.SelectMany(r => r.CachedArrays)];

   /// <summary>Number of part files currently holding an open stream.</summary>
   public int OpenStreams => _readers.Count(r => r.HasOpenStream);

   public void Dispose()
   {
      foreach (var file in _readers)
         file.Dispose();
   }

   /// <summary>
   /// The .XNNNN/.FNNNN part files of a restart set, in step order. Given a .XNNNN or
   /// .FNNNN file, the siblings with the same name and letter are looked up; any other
   /// file stands alone.
   /// </summary>
   private static List<string> StepFiles(string filePath)
   {
      var    extension = Path.GetExtension(filePath);

      // Only .XNNNN or .FNNNN name a restart family; any other file stands alone.
      if (!StepExtension().IsMatch(extension))
         return [filePath];

      // GetFullPath lets a bare file name resolve to the current directory instead of an empty
      // directory name.
      var    directory = Path.GetDirectoryName(Path.GetFullPath(filePath))!;
      var    name      = Path.GetFileNameWithoutExtension(filePath);
      // The letter is compared case-insensitively, so .x0002 and .X0002 parts join the same set.
      // CASE.* also matches CASE.A.X0001, which the name check below drops. Sorting on the parsed
      // number puts .X0010 after .X0009.
      var    letter    = char.ToUpperInvariant(extension[1]);

      // Keep only files with the same name and the same step-extension letter.
      var parts = Directory.EnumerateFiles(directory, name + ".*")
                           .Where(f => Path.GetFileNameWithoutExtension(f)
                                           .Equals(name, StringComparison.OrdinalIgnoreCase))
                           .Where(f => StepExtension().IsMatch(Path.GetExtension(f)) &&
                                       char.ToUpperInvariant(Path.GetExtension(f)[1]) == letter)
                           .OrderBy(f => int.Parse(Path.GetExtension(f).AsSpan(2),
                                                   System.Globalization.CultureInfo.InvariantCulture))
                           .ToList();

      // When no matching sibling is found, the given path is used alone.
      var result = parts.Count > 0 ? parts : [filePath];
      return result;
   }

   private static List<ReportStepInfo> BuildStepIndex(EclipseFileReader reader,
                                                      int readerIndex,
                                                      string filePath)
   {
      var stepList = new List<ReportStepInfo>();
      var headers  = reader.Headers;
      for (var i = 0; i < headers.Count; i++)
      {
         if (headers[i].Keyword != "SEQNUM")
            continue;

         var seqnum     = reader.GetInteArray(i);
         // An empty SEQNUM array numbers the block by its position in this file; the third block
         // gets 2.
         var reportStep = seqnum.Length > 0 ? seqnum[0] : stepList.Count;
         // A block runs until the next SEQNUM or the end of the file. Headers before the first
         // SEQNUM belong to no step, and an empty part gives no step.
         if (stepList.Count > 0)
            stepList[^1] = stepList[^1] with { EndIndex = i };

         stepList.Add(new ReportStepInfo(reportStep, readerIndex, i, headers.Count));
      }

      // A part without SEQNUM block takes its step from the extension (.X0200/.F0200).
      if (stepList.Count == 0 && headers.Count > 0 &&
          TryNonUnifiedStep(filePath, out var step))
         stepList.Add(new ReportStepInfo(step, readerIndex, 0, headers.Count));

      return stepList;
   }

   /// <summary>
   /// The step of a non-unified .XNNNN/.FNNNN restart file, or false for any other extension.
   /// </summary>
   private static bool TryNonUnifiedStep(string filePath, out int step)
   {
      step = 0;
      var extension = Path.GetExtension(filePath);
      if (!StepExtension().IsMatch(extension))
         return false;

      // NumberStyles.None accepts digits only. The regex has already fixed four of them, so .X0200
      // gives 200.
      return int.TryParse(extension.AsSpan(2), System.Globalization.NumberStyles.None,
                          System.Globalization.CultureInfo.InvariantCulture, out step);
   }

   /// <summary>True for non-unified step extensions: .Xnnnn and .Fnnnn.</summary>
   [GeneratedRegex(@"^\.[XxFf]\d{4}$")]
   private static partial Regex StepExtension();

    /// <summary>
    /// The report step number, date and simulation days of every step, in step order; a step
    /// whose INTEHEAD date cannot be read keeps a null date.
    /// </summary>
    private List<ReportStep> BuildReportSteps()
   {
      var steps = new List<ReportStep>(_steps.Count);
      foreach (var step in _steps)
      {
         var names = GetArrayNames(step.StepNumber);
         DateTime? date = null;
         // The presence checks avoid FindArray, which throws KeyNotFoundException for a missing
         // keyword.
         if (names.Contains("INTEHEAD"))
            date = TryReadDate(GetInteData("INTEHEAD", step.StepNumber));

         // DOUBHEAD(1) is the simulation time at the restart step in days. An absent
         // or empty DOUBHEAD leaves zero days.
         var days = 0.0;
         if (names.Contains("DOUBHEAD"))
         {
            var doubhead = GetDoubData("DOUBHEAD", step.StepNumber);
            if (doubhead.Length > 0)
               days = doubhead[0];
         }

         steps.Add(new ReportStep(step.StepNumber, date, days));
      }
      return steps;
   }

   private static DateTime? TryReadDate(int[]? inteHead)
   {
      // INTEHEAD must hold at least 67 elements so that zero-based index 66, the year, exists.
      if (inteHead is not { Length: > InteHeadYear })
         return null;

      var day   = inteHead[InteHeadDay];
      var month = inteHead[InteHeadMonth];
      var year  = inteHead[InteHeadYear];

      // The month is tested before DateTime.DaysInMonth, which throws for a month outside 1..12;
      // short-circuiting keeps that call from running on a bad month. Day 31 with month 4 gives
      // null because April has 30 days.
      if (year <= 0 || month is < 1 or > 12 || day < 1 || day > DateTime.DaysInMonth(year, month))
         return null;

      return new DateTime(year, month, day);
   }

   /// <summary>Info about the specified report step, throwing if not found.</summary>
   private ReportStepInfo GetStepInfo(int step) =>
      _steps.FirstOrDefault(s => s.StepNumber == step)
         ?? throw new KeyNotFoundException($"Report step {step} not found");

   private (EclipseFileReader, int) FindArray(string name, int step)
   {
      var info   = GetStepInfo(step);
      var file   = _readers[info.Reader];
      var headers = file.Headers;

      for (var i = info.StartIndex; i < info.EndIndex; i++)
      {
         if (headers[i].Keyword == name)
         {
            // The part is activated before its array is read, which releases the streams of the
            // previously used part.
            Activate(info.Reader);
            return (file, i);
         }
      }

      throw new KeyNotFoundException($"Array '{name}' not found in report step {step}");
   }

   /// <summary>
   /// With several part files, releases the streams of the previously used part when
   /// another part is read, so only one part is kept open.
   /// </summary>
   private void Activate(int readerIndex)
   {
      // A single file is never released here, so its stream stays open until Dispose.
      if (_readers.Count < 2)
         return;

      // The lock keeps the update of _active and the release of the previous part together when
      // several threads read.
      using var scope = _activeLock.EnterScope();
      if (_active >= 0 && _active != readerIndex)
         _readers[_active].ReleaseStreams();

      _active = readerIndex;
   }

   private sealed record ReportStepInfo(
      int StepNumber,
      int Reader,
      int StartIndex,
      int EndIndex);

   /// <summary>
   /// This list is built once in the constructor and not refreshed afterwards.
   /// </summary>
   private readonly List<ReportStep> _reportSteps;

   private readonly List<EclipseFileReader> _readers = [];
   private readonly List<ReportStepInfo> _steps = [];
   private readonly System.Threading.Lock _activeLock = new();
   /// <summary>
   /// -1 means no part is active; otherwise the value is an index into _readers.
   /// </summary>
   private int _active = -1;
}

/// <summary>A report step: its step number, the date it corresponds to,
/// and the simulation time at the step.</summary>
/// <remarks>
/// Date comes from the step's INTEHEAD; a step whose date cannot be read has a null
/// date. SimDays is the simulation time at the step in days (DOUBHEAD).
/// </remarks>
public sealed record ReportStep(int Number, DateTime? Date, double SimDays);
