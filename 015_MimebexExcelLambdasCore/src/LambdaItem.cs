using Mimebex.Excel.Core.Snapshots;

namespace Mimebex.Excel.Lambdas.Core;

/// <summary>
/// One indexed lambda from a Snapshot: its parsed <see cref="LambdaDetail"/>, paired with the
/// snapshot it came from.
/// </summary>
public sealed record LambdaItem(LambdaDetail Detail, ExcelStateSnapshot Snapshot)
{
    /// <summary>The lightweight cross-referencing record — a convenience over <see cref="Detail"/>'s.</summary>
    public LambdaListing Listing => Detail.Listing;

    /// <summary>
    /// True when <paramref name="idOrSlug"/> names this lambda — matching its document id or slug
    /// case-insensitively.
    /// </summary>
    public bool Is(string idOrSlug) =>
        !string.IsNullOrWhiteSpace(idOrSlug)
        && (Listing.Id.Equals(idOrSlug, StringComparison.OrdinalIgnoreCase)
            || Listing.Slug.Equals(idOrSlug, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Whether <paramref name="text"/> occurs in any of this lambda's names or
    /// descriptive fields (title, names, id, slug, summary, description, tags), case-insensitively;
    /// a blank <paramref name="text"/> always matches.
    /// </summary>
    public bool Matches(string text) =>
        string.IsNullOrWhiteSpace(text)
        || Contains(Listing.Title, text)
        || Listing.Names.Any(name => Contains(name, text))
        || Contains(Listing.Id, text)
        || Contains(Listing.Slug, text)
        || Contains(Listing.Summary, text)
        || Contains(Detail.Description, text)
        || Listing.Tags.Any(tag => Contains(tag, text));

    /// <summary>Finds the item whose id or slug is <paramref name="idOrSlug"/> (case-insensitive), or null when none or blank.</summary>
    public static LambdaItem? Find(IEnumerable<LambdaItem> items, string idOrSlug)
    {
        // The first match in enumeration order wins. Where one item's id equals another item's
        // slug, the earlier item is returned.
        return string.IsNullOrWhiteSpace(idOrSlug)
            ? null
            : items.FirstOrDefault(i => i.Is(idOrSlug));
    }

    /// <summary>The <see cref="LambdaListing"/> of every matching item (see <see cref="Matches"/>), in order.</summary>
    public static IReadOnlyList<LambdaListing> List(IEnumerable<LambdaItem> items, string text) =>
        items.Where(i => i.Matches(text)).Select(i => i.Listing).ToList();

    /// <summary>
    /// A null candidate never matches; "== true" turns the null from ?. into false. The comparison
    /// is ordinal, not culture-sensitive.
    /// </summary>
    private static bool Contains(string? candidate, string text) =>
        candidate?.Contains(text, StringComparison.OrdinalIgnoreCase) == true;
}
