namespace Mimebex.Cmg.Io.Sr3.Internal;

/// <summary>
/// Decodes the master time table's Date: the calendar day as the number YYYYMMDD, and the time
/// of day as its fraction (20200101.5 is 1 Jan 2020, 12:00).
/// </summary>
internal static class Sr3DateDecoder
{
    /// <summary>Null when the value is not a real calendar day.</summary>
    internal static DateTime? Decode(double raw)
    {
        if (!double.IsFinite(raw) || raw < 10000101 || raw >= 100000000)
        {
            return null;
        }

        var day = (int)Math.Floor(raw);
        int year = day / 10000, month = day / 100 % 100, dayOfMonth = day % 100;
        if (month is < 1 or > 12 || dayOfMonth < 1 || dayOfMonth > DateTime.DaysInMonth(year, month))
        {
            return null;
        }

        return new DateTime(year, month, dayOfMonth).AddDays(raw - day);
    }
}
