using System.Text;
using Mimebex.PO.Web.Api.Contracts.Common;

namespace Mimebex.Content.V2.Packs;

/// <summary>
/// The digest of a packed pack as it is embedded: each item's Id, ContentHash and markdown, in
/// pack order (the order lookups resolve by).
/// </summary>
public static class ContentPackDigest
{
    public static string Of(PackedContentPackage packed, IReadOnlyDictionary<string, string> docs)
    {
        ArgumentNullException.ThrowIfNull(packed);
        ArgumentNullException.ThrowIfNull(docs);
        var text = new StringBuilder();
        foreach (var item in packed.Items)
        {
            ContentPackItemHash.AppendLengthPrefixed(text, item.Id);
            ContentPackItemHash.AppendLengthPrefixed(text, item.ContentHash);
            ContentPackItemHash.AppendLengthPrefixed(text, docs.GetValueOrDefault(item.Id));
        }

        return ContentPackItemHash.ToLowerHex(text);
    }
}
