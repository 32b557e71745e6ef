namespace Mimebex.Engineering.PTA.Diagnostics;

/// <summary>
/// Resolves a derivative time back to the input sample it came from. The derivative is computed on
/// the same time column and reported in input order, so each time is looked for from just past the
/// previous match first, which keeps repeated times on their own samples.
/// </summary>
internal sealed class TimeAxisMatcher
{
    private readonly double[] _times;
    private int _next;

    public TimeAxisMatcher(double[] times)
    {
        ArgumentNullException.ThrowIfNull(times);
        _times = times;
    }

    /// <summary>Index of the sample holding <paramref name="time"/>.</summary>
    /// <exception cref="InvalidOperationException">No sample holds that time.</exception>
    public int Find(double time)
    {
        int index = Scan(time, _next, _times.Length);
        if (index < 0)
            index = Scan(time, 0, Math.Min(_next, _times.Length));
        if (index < 0)
            throw new InvalidOperationException($"No sample of the time column holds the derivative time {time}.");
        _next = index + 1;
        return index;
    }

    private int Scan(double time, int from, int to)
    {
        for (int i = from; i < to; i++)
        {
            if (_times[i] == time)
                return i;
        }

        return -1;
    }
}
