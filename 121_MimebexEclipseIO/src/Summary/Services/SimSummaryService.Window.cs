namespace Mimebex.Eclipse.IO.Summary.Services;

public sealed partial class SimSummaryService
{
  /// <summary>
  /// The steps a window keeps, as a start index and a length: First/Last fence 1-based steps
  /// (clamped to the run), and the TIME or date bounds then drop the steps whose TIME lies outside
  /// them, bounds inclusive. A TIME or date bound needs the run's TIME axis; a date bound also its
  /// start date. A TIME/date window that keeps nothing throws, saying what the run spans.
  /// </summary>
  private static (int start, int length) ResolveWindow(SimVectorWindow window, float[] time, DateTime? startDate, int runSteps)
  {
    var from = window.FromTime ?? DaysSinceStart(window.FromDate, startDate, "from");
    var to = window.ToTime ?? DaysSinceStart(window.ToDate, startDate, "to");

    var first = Math.Max(1, window.First ?? 1) - 1;
    var last = Math.Min(runSteps, window.Last ?? runSteps) - 1;

    if (from == null && to == null)
      return first > last ? (first, 0) : (first, last - first + 1);

    if (time == null)
      throw new InvalidOperationException("The run carries no TIME vector, so the window cannot be placed by TIME or date; give it as First/Last steps.");

    last = Math.Min(last, time.Length - 1);
    while (first <= last && from != null && time[first] < from)
      first++;
    while (last >= first && to != null && time[last] > to)
      last--;

    if (first > last)
      throw new InvalidOperationException(EmptyWindow(from, to, time, startDate));

    return (first, last - first + 1);
  }
}
