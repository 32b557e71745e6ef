/*
 * Directed link between two units, keyed by both names joined with a fixed separator.
 */
namespace Mimebex.Engineering.Process.Flowsheet;

internal sealed class SetLink
{
    public SetLink(string key, int from, int to)
    {
        this.Key = key;
        this.From = from;
        this.To = to;
    }

    public string Key { get; }

    public int From { get; }

    public int To { get; }

    public static string KeyOf(string fromUnit, string toUnit)
        => fromUnit + "\nset\n" + toUnit;
}
