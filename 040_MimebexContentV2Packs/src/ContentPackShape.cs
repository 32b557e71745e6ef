using Mimebex.PO.Web.Api.Contracts.Common;

namespace Mimebex.Content.V2.Packs;

/// <summary>
/// One content kind's mapping between its v2 snapshot package and the packed wire form: the
/// <see cref="PackedContentPackage"/> plus the per-item markdown ("docs"), keyed by item key.
/// </summary>
public sealed class ContentPackShape<TPackage, TItem>
{
    private readonly Func<TPackage, IReadOnlyList<TItem>> _items;
    private readonly Func<TItem, string> _key;
    private readonly Func<TItem, PackedContentItem> _toPacked;
    private readonly Func<PackedContentItem, string, TItem> _fromPacked;
    private readonly Func<TPackage, PackedContentPackage> _envelope;
    private readonly Func<PackedContentPackage, IReadOnlyList<TItem>, TPackage> _assemble;

    public ContentPackShape(
        Func<TPackage, IReadOnlyList<TItem>> items,
        Func<TItem, string> key,
        Func<TItem, PackedContentItem> toPacked,
        Func<PackedContentItem, string, TItem> fromPacked,
        Func<TPackage, PackedContentPackage> envelope,
        Func<PackedContentPackage, IReadOnlyList<TItem>, TPackage> assemble,
        Func<PackedContentPackage, IReadOnlyDictionary<string, string>, string> digest)
    {
        _items = items;
        _key = key;
        _toPacked = toPacked;
        _fromPacked = fromPacked;
        _envelope = envelope;
        _assemble = assemble;
    }

    /// <summary>
    /// Packs a package: the envelope with every item packed in order, and each item's markdown
    /// keyed by the item's key.
    /// </summary>
    public (PackedContentPackage Package, IReadOnlyDictionary<string, string> Docs) Pack(TPackage package, Func<TItem, string> markdown)
    {
        var items = _items(package);
        var docs = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (var item in items)
        {
            docs[_key(item)] = markdown(item);
        }

        return (_envelope(package) with { Items = items.Select(_toPacked).ToList() }, docs);
    }

    /// <summary>
    /// Rebuilds the package from its packed form, pairing each packed item with its markdown by
    /// Id. A missing markdown entry is read as empty, which the item mapping rejects by name.
    /// </summary>
    public TPackage Assemble(PackedContentPackage packed, IReadOnlyDictionary<string, string> docs)
    {
        ArgumentNullException.ThrowIfNull(packed);
        ArgumentNullException.ThrowIfNull(docs);
        var items = packed.Items.Select(p => _fromPacked(p, docs.GetValueOrDefault(p.Id, ""))).ToList();
        return _assemble(packed, items);
    }
}
