using System.Globalization;
using System.Text.RegularExpressions;

namespace Mimebex.Eclipse.IO.Summary.Services;

/// <summary>
/// The linear block addressing summary block vectors are read by.
///
/// Cells of a structured grid are numbered i-fastest, j next, k slowest.
/// </summary>
public static class SummaryBlockAddress
{
  /// <summary>1-based block number for the 1-based cell <paramref name="i"/>/<paramref name="j"/>/<paramref name="k"/>.</summary>
  public static int Number(int i, int j, int k, int nx, int ny) => i + (j - 1) * nx + (k - 1) * nx * ny;

  /// <summary>True when (i, j, k) is a real cell of an nx x ny x nz grid. All three are 1-based.</summary>
  public static bool InGrid(int i, int j, int k, int nx, int ny, int nz)
    => nx > 0 && ny > 0 && nz > 0 && i >= 1 && i <= nx && j >= 1 && j <= ny && k >= 1 && k <= nz;

  /// <summary>
  /// Reads a block key as a summary spec names one: a mnemonic followed by its I, J, K.
  /// <c>BPR:27,19,1</c>. The name is returned as written.
  /// </summary>
  public static bool TryRead(string spec, out string name, out int i, out int j, out int k)
  {
    // Both out values are set before any early return, so a false result always leaves name null
    // and i, j, k at zero.
    name = null;
    i = j = k = 0;
    if (string.IsNullOrWhiteSpace(spec)) return false;

    var text = spec.Trim();
    Match match;
    // A match that exceeds the 100 ms timeout is treated as not a key.
    try { match = Key.Match(text); }
    catch (RegexMatchTimeoutException) { return false; }

    // The whole trimmed text must be a single key. The lookahead also accepts a trailing
    // separator, so "BPR:1,2,3, FOPR" matches only a prefix and is rejected here.
    if (!match.Success || match.Index != 0 || match.Length != text.Length)
      return false;

    // Digit runs too long for an int, such as 99999999999, fail to parse and the spec is rejected.
    if (!int.TryParse(match.Groups["i"].Value, NumberStyles.None, CultureInfo.InvariantCulture, out i)
      || !int.TryParse(match.Groups["j"].Value, NumberStyles.None, CultureInfo.InvariantCulture, out j)
      || !int.TryParse(match.Groups["k"].Value, NumberStyles.None, CultureInfo.InvariantCulture, out k))
      return false;

    name = match.Groups["name"].Value;
    return true;
  }

  /// <summary>
  /// The spec lists arrive joined with a bare <c>,</c>, and a block address carries commas of its
  /// own. A key is recognised by its shape -- a name followed by three integers -- and kept whole;
  /// every other comma is a separator.
  /// </summary>
  public static List<string> SplitSpecs(string specs)
  {
    if (string.IsNullOrWhiteSpace(specs)) return new List<string>();

    // A comma inside a key stays inside it; the others are the separators.
    var guarded = Key.Replace(specs, match => match.Value.Replace(",", CommaSentinel, StringComparison.Ordinal));
    // "FOPR,BPR:1,2,3,WOPR" splits into FOPR, BPR:1,2,3 and WOPR. Empty entries are dropped, and
    // each entry is trimmed.
    return guarded.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
      .Select(spec => spec.Replace(CommaSentinel, ",", StringComparison.Ordinal))
      .ToList();
  }

  // A character that cannot occur in mnemonic text, so the substitution round-trips.
  private const string CommaSentinel = "\u001F";

  /// <summary>
  /// Re-keys every <c>&lt;mnemonic&gt;:I,J,K</c> in <paramref name="text"/> as <c>&lt;mnemonic&gt;::n</c>,
  /// where <c>n</c> is the block's linear number for the run's grid.
  ///
  /// <para>
  /// A cell outside <paramref name="dims"/> is re-keyed as <c>&lt;mnemonic&gt;::-1</c>; without usable
  /// dimensions the number is left empty.
  /// </para>
  /// </summary>
  public static string RewriteKeys(string text, IReadOnlyList<int> dims)
  {
    // Null text is treated as empty.
    return Key.Replace(text ?? string.Empty, match =>
    {
      var name = match.Groups["name"].Value;

      // An unusable grid or an index that overflows int leaves the number empty.
      if (dims == null || dims.Count < 2 || dims[0] <= 0 || dims[1] <= 0
        || !int.TryParse(match.Groups["i"].Value, NumberStyles.None, CultureInfo.InvariantCulture, out var i)
        || !int.TryParse(match.Groups["j"].Value, NumberStyles.None, CultureInfo.InvariantCulture, out var j)
        || !int.TryParse(match.Groups["k"].Value, NumberStyles.None, CultureInfo.InvariantCulture, out var k))
        return name + "::";

      // The range check runs only when nz is known and positive. With two dimensions, the number
      // is computed unchecked. For dims 10x5x3, BPR:3,2,2 becomes BPR::63 (3 + 1*10 + 1*50), and
      // BPR:11,1,1 becomes BPR::-1.
      return dims.Count >= 3 && dims[2] > 0 && !InGrid(i, j, k, dims[0], dims[1], dims[2])
        ? name + "::-1"
        : $"{name}::{Number(i, j, k, dims[0], dims[1])}";
    });
  }

  /// <summary>
  /// A mnemonic, then three integers, at the start of a spec or right after a list separator, and
  /// followed by a separator or the end of the text.
  /// </summary>
  private static readonly Regex Key = new(
    @"(?<=^|,\s*)(?<name>[A-Za-z0-9_]+):(?<i>\d+),(?<j>\d+),(?<k>\d+)(?=\s*(?:,|$))",
    RegexOptions.CultureInvariant,
    TimeSpan.FromMilliseconds(100));
}
