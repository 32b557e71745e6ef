namespace Mimebex.Engineering.PTA.TestTypes;

/// <summary>
/// Looks up the Bourdet derivative computed at a time. Times are matched exactly, since they are
/// the very values the derivative was computed on; the first derivative at a repeated time wins.
/// </summary>
internal sealed class BourdetLookup
{
    private readonly Dictionary<double, double> _byTime = new();

    public BourdetLookup((double Time, double Derivative)[] derivative)
    {
        ArgumentNullException.ThrowIfNull(derivative);
        foreach (var (time, value) in derivative)
            _byTime.TryAdd(time, value);
    }

    /// <summary>The derivative at <paramref name="time"/>, or null where none was computed.</summary>
    public double? Find(double time) => _byTime.TryGetValue(time, out var value) ? value : null;
}
