using System.Text.RegularExpressions;

namespace Mimebex.Cmg.Io.Sr3.Internal;

/// <summary>Splits a layer origin such as <c>INJECT (K=10)</c> into its well and its K index.</summary>
internal static partial class Sr3LayerOrigin
{
    /// <summary>
    /// The well part and a cell holding the K index (I and J stay 0: the origin names none); an
    /// origin without the <c>(K=n)</c> suffix is returned whole, with no cell.
    /// </summary>
    internal static (string Well, Sr3CellIndex? Cell) Split(string origin)
    {
        var match = Layer().Match(origin ?? string.Empty);
        return match.Success && int.TryParse(match.Groups["k"].Value, out var k)
            ? (match.Groups["well"].Value, new Sr3CellIndex(0, 0, k))
            : (origin ?? string.Empty, null);
    }

    [GeneratedRegex(@"^(?<well>.*?)\s*\(\s*K\s*=\s*(?<k>\d+)\s*\)$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex Layer();
}
