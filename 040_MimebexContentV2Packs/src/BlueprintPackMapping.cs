using Mimebex.Content.Core;
using Mimebex.Excel.Blueprints.Core;
using Mimebex.Excel.Core.Snapshots;
using Mimebex.Excel.Core.Snapshots.Wire;
using Mimebex.PO.Web.Module.Blueprints.Contracts.V2;

namespace Mimebex.Content.V2.Packs;

public static class BlueprintPackMapping
{
    /// <summary>
    /// Builds a catalogue item from one snapshot, as <see cref="LambdaPackMapping.ToItem"/> does for
    /// lambdas: the slug falls back to the Id and the title to the slug; the summary is the prose
    /// summary, else the description's lead lines.
    /// </summary>
    public static BlueprintItem ToItem(GetBlueprintSnapshotResponse item, string markdown = "")
    {
        ArgumentNullException.ThrowIfNull(item);
        var prose = item.Prose;
        var slug = string.IsNullOrWhiteSpace(prose.Slug) ? prose.Id : prose.Slug;
        var title = string.IsNullOrWhiteSpace(prose.Title) ? slug : prose.Title;
        var description = prose.Description ?? "";
        var snapshot = item.Excel is null ? ExcelStateSnapshot.Empty : SnapshotEpplusPrefixes.Strip(ExcelStateSnapshotMapping.ToSnapshot(item.Excel));
        var listing = new BlueprintListing
        {
            Id = prose.Id,
            Slug = slug,
            Title = title,
            Hub = prose.Hub ?? "",
            Tags = prose.Tags ?? [],
            Facets = prose.Facets is { Count: > 0 }
                ? new Dictionary<string, string>(prose.Facets, StringComparer.OrdinalIgnoreCase)
                : ContentMeta.EmptyFacets,
            Summary = string.IsNullOrWhiteSpace(prose.Summary) ? LambdaPackMapping.Summary(description) : prose.Summary,
        };
        return new BlueprintItem(new BlueprintDetail
        {
            Listing = listing,
            Heading = title,
            Description = description,
            Workflow = prose.Workflow ?? "",
            Notes = prose.Notes ?? "",
            TestCases = (prose.TestCases ?? []).Select(c => new ContentTestCase(c.Case, c.Set, c.Expect, c.Tolerance)).ToList(),
            Shape = BlueprintShape.Of(snapshot),
            Markdown = markdown ?? "",
        }, snapshot);
    }
}
