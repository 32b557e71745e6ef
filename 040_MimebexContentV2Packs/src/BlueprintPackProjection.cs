/*
 * Builds an ExcelBlueprint from one snapshot response, with markdown rendered from the blueprint
 * itself. The slug falls back to the prose Id and the title to the slug. The summary comes from
 * the prose summary or the description's lead lines. The blueprint is assembled without markdown,
 * rendered, then copied with SourceContent filled in.
 */
using Mimebex.Content.Core;
using Mimebex.Excel.Blueprints.Core;
using Mimebex.Excel.Blueprints.Core.Canonical;
using Mimebex.Excel.Core.Snapshots;
using Mimebex.Excel.Core.Snapshots.Wire;
using Mimebex.PO.Web.Module.Blueprints.Contracts.V2;

namespace Mimebex.Content.V2.Packs;

public static class BlueprintPackProjection
{
    /// <summary>
    /// Builds the full canonical blueprint (metadata, docs, sheet and rendered markdown), as
    /// <see cref="LambdaPackProjection.ToPack"/> does for lambdas.
    /// </summary>
    public static ExcelBlueprint Full(GetBlueprintSnapshotResponse item)
    {
        // Only the response is checked; item.Prose is read without a null check.
        ArgumentNullException.ThrowIfNull(item);
        var prose = item.Prose;
        var slug = string.IsNullOrWhiteSpace(prose.Slug) ? prose.Id : prose.Slug;
        // The hub also sets Category: a blank hub gives "Uncategorized", and "finance" gives
        // "FINANCE".
        var hub = prose.Hub ?? "";
        // Only a null title falls back to the slug; an empty or blank title is kept as is.
        var title = prose.Title ?? slug;
        var description = prose.Description ?? "";
        // With no Excel part, the empty snapshot gives an empty sheet and no required functions.
        var snapshot = item.Excel is null ? ExcelStateSnapshot.Empty : ExcelStateSnapshotMapping.ToSnapshot(item.Excel);

        // Render reads the assembled blueprint, so the body is built first with empty
        // SourceContent and then copied with the rendered markdown.
        var body = new ExcelBlueprint
        {
            Id = slug,
            SourceContent = "",
            Metadata = new ExcelBlueprintMetadata
            {
                Id = slug,
                Cid = prose.Id,
                Hub = hub,
                Title = title,
                Description = string.IsNullOrWhiteSpace(prose.Summary) ? LambdaPackMapping.Summary(description) : prose.Summary,
                Slug = slug,
                Category = string.IsNullOrWhiteSpace(hub) ? "Uncategorized" : hub.ToUpperInvariant(),
                Tags = prose.Tags ?? [],
                Facets = prose.Facets is { Count: > 0 }
                    ? new Dictionary<string, string>(prose.Facets, StringComparer.OrdinalIgnoreCase)
                    : ContentMeta.EmptyFacets,
                RequiredFunctions = BlueprintShape.Of(snapshot).Functions,
            },
            Docs = new ExcelBlueprintDocs
            {
                Title = title,
                Description = description,
                Workflow = string.IsNullOrWhiteSpace(prose.Workflow) ? null : prose.Workflow,
                Notes = string.IsNullOrWhiteSpace(prose.Notes) ? null : prose.Notes,
            },
            Sheet = SnapshotExcelBlueprintProjector.ToSheet(snapshot),
        };

        // Only these four members carry over from body. A member set on body but not copied here
        // is lost from the result.
        return new ExcelBlueprint
        {
            Id = body.Id,
            Metadata = body.Metadata,
            Docs = body.Docs,
            Sheet = body.Sheet,
            SourceContent = ExcelBlueprintMarkdown.Render(body),
        };
    }
}
