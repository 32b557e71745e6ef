using System.Globalization;

namespace Mimebex.Eclipse.IO.Summary.Services;

/// <summary>
/// A trim applied to the vectors a series read answers with.
///
/// A bound is given either as days since TIME 0 or as a calendar date.
///
/// <c>First</c> and <c>Last</c> fence steps, counting from 1.
/// </summary>
public sealed class SimVectorWindow
{
  /// <summary>Lower bound in days since TIME 0, as the .UNSMRY's first row counts them.</summary>
  public double? FromTime { get; init; }

  /// <summary>Upper bound in days since TIME 0.</summary>
  public double? ToTime { get; init; }

  /// <summary>A calendar date, converted to days since the run's START for the TIME axis.</summary>
  public DateTime? FromDate { get; init; }
  /// <summary>
  /// Upper bound as a calendar date, converted the same way as FromDate.
  /// </summary>
  public DateTime? ToDate { get; init; }

  /// <summary>The 1-based step the slice starts at.</summary>
  public int? First { get; init; }

  /// <summary>The 1-based step it ends at, inclusive.</summary>
  public int? Last { get; init; }

  /// <summary>
  /// True only when no bound of any kind is given.
  /// </summary>
  public bool IsEmpty =>
    FromTime == null && ToTime == null
    && FromDate == null && ToDate == null
    && First == null && Last == null;

  /// <summary>
  /// Builds the window from the raw strings a command supplies. Null when no bound is given.
  /// </summary>
  public static SimVectorWindow Parse(string from, string to, int? first, int? last)
  {
    // Each bound is parsed on its own and throws under its own name, so an error says which one is
    // bad.
    var (fromTime, fromDate) = ParseBound(from, nameof(from));
    var (toTime, toDate) = ParseBound(to, nameof(to));

    var window = new SimVectorWindow
    {
      FromTime = fromTime,
      FromDate = fromDate,
      ToTime = toTime,
      ToDate = toDate,
      First = first,
      Last = last,
    };

    return window.IsEmpty ? null : window;
  }

  /// <summary>
  /// A bound is either days since START or a date. ISO is the only date form tried, because a
  /// culture-shaped date would parse differently on two machines and silently trim one of them.
  /// </summary>
  private static (double? time, DateTime? date) ParseBound(string text, string name)
  {
    if (string.IsNullOrWhiteSpace(text))
      return (null, null);

    var value = text.Trim();

    // A number is tried first, so "1e3" reads as 1000 days. NaN and infinities fail the finite
    // check and fall through to the date attempt, which then throws.
    if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var time)
      && double.IsFinite(time))
      return (time, null);

    // With an exact format and DateTimeStyles.None, the date always lands at midnight, matching
    // the start date it is measured from.
    if (DateTime.TryParseExact(value, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
      return (null, date);

    throw new ArgumentException($"{name} '{value}' is neither a TIME in days (365) nor a date yyyy-MM-dd (2016-01-01).");
  }
}
