using System.Security.Cryptography;
using System.Text;

namespace Mimebex.Content.V2.Packs;

/// <summary>
/// Lower-case hex SHA-256 hashes over length-prefixed fields ("2:ab1:c"), so field boundaries
/// stay unambiguous.
/// </summary>
public static class ContentPackItemHash
{
    /// <summary>
    /// The hash of a whole pack from its items' keys and source hashes, taken in ordinal key
    /// order so the same items give the same hash whatever their order.
    /// </summary>
    public static string OfPack(IEnumerable<(string Key, string SourceContent)> items)
    {
        ArgumentNullException.ThrowIfNull(items);
        var text = new StringBuilder();
        foreach (var (key, sourceContent) in items.OrderBy(i => i.Key, StringComparer.Ordinal))
        {
            AppendLengthPrefixed(text, key);
            AppendLengthPrefixed(text, sourceContent);
        }

        return ToLowerHex(text);
    }

    internal static void AppendLengthPrefixed(StringBuilder text, string? value)
        => text.Append(value?.Length ?? 0).Append(':').Append(value);

    internal static string ToLowerHex(StringBuilder text)
        => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text.ToString()))).ToLowerInvariant();
}
