/*
 * Defines two ready-made pack shapes, one for blueprint snapshots and one for lambda snapshots, by
 * handing each `ContentPackShape` constructor the same ordered set of delegates. These delegates
 * pick the item list out of a package, key items by prose id, pack and unpack single items, build
 * an empty envelope, and rebuild a package from an envelope plus items. Packing keeps only what
 * markdown cannot supply; unpacking pairs a packed item with its markdown to restore the prose. A
 * rebuilt package hashes its (id, content hash) pairs, takes categories from the items' hubs, and
 * flattens their tags, treating null tags as none.
 */
using Mimebex.Excel.Blueprints.Core;
using Mimebex.Excel.Lambdas.Core;
using Mimebex.PO.Web.Api.Contracts.Common;
using Mimebex.PO.Web.Module.Blueprints.Contracts.V2;
using Mimebex.PO.Web.Module.Lambdas.Contracts.V2;

namespace Mimebex.Content.V2.Packs;

/// <summary>
/// The pack shapes: the normalised, serialisation-neutral form each content pack travels in.
/// Blueprints and Lambdas are the two kinds. Each owns the mapping between its v2 snapshot and the
/// shared <see cref="PackedContentItem"/>/<see cref="PackedContentPackage"/> wire form, via
/// <see cref="ContentPackShape{TPackage,TItem}"/>.
/// </summary>
public static class ContentPackShapes
{
    /// <summary>The Blueprints pack shape. Test cases travel on the packed item; the prose is rebuilt from markdown.</summary>
    public static ContentPackShape<BlueprintSnapshotPackageResponse, GetBlueprintSnapshotResponse> Blueprints { get; } =
        new(
            p => p.Blueprints,
            i => i.Prose.Id,
            ToPacked,
            FromPackedBlueprint,
            _ => new() { Items = Array.Empty<PackedContentItem>() },
            (envelope, items) => new BlueprintSnapshotPackageResponse
            {
                Hash = ContentPackSummary.Hash(items.Select(i => (i.Prose.Id, i.ContentHash))),
                CreatedAt = envelope.CreatedAt ?? "",
                Categories = ContentPackSummary.Distinct(items.Select(i => i.Prose.Hub)),
                Tags = ContentPackSummary.Distinct(items.SelectMany(i => i.Prose.Tags ?? Array.Empty<string>())),
                Blueprints = items,
            },
            ContentPackDigest.Of);

    /// <summary>The Lambdas pack shape. Parameters and examples are rebuilt from markdown.</summary>
    public static ContentPackShape<LambdaSnapshotPackageResponse, GetLambdaSnapshotResponse> Lambdas { get; } =
        new(
            p => p.Lambdas,
            i => i.Prose.Id,
            ToPacked,
            FromPackedLambda,
            _ => new() { Items = Array.Empty<PackedContentItem>() },
            (envelope, items) => new LambdaSnapshotPackageResponse
            {
                Hash = ContentPackSummary.Hash(items.Select(i => (i.Prose.Id, i.ContentHash))),
                CreatedAt = envelope.CreatedAt ?? "",
                Categories = ContentPackSummary.Distinct(items.Select(i => i.Prose.Hub)),
                Tags = ContentPackSummary.Distinct(items.SelectMany(i => i.Prose.Tags ?? Array.Empty<string>())),
                Lambdas = items,
            },
            ContentPackDigest.Of);

    /// <summary>
    /// Packs a blueprint by keeping its id, Excel payload, content hash and test cases, copied in
    /// order into `PackedTestCase` records. The rest of the prose is dropped because
    /// `FromPackedBlueprint` rebuilds it from markdown.
    /// </summary>
    private static PackedContentItem ToPacked(GetBlueprintSnapshotResponse item) => new()
    {
        Id = item.Prose.Id,
        TestCases = item.Prose.TestCases.Select(c => new PackedTestCase(c.Case, c.Set, c.Expect, c.Tolerance)).ToList(),
        Excel = item.Excel,
        ContentHash = item.ContentHash,
    };

    /// <summary>
    /// Packs a lambda without test cases and leaves `TestCases` at its default. On unpacking, its
    /// parameters and examples come from the markdown instead.
    /// </summary>
    private static PackedContentItem ToPacked(GetLambdaSnapshotResponse item) => new()
    {
        Id = item.Prose.Id,
        Excel = item.Excel,
        ContentHash = item.ContentHash,
    };

    /// <summary>
    /// Takes every prose field from the parsed markdown, including the id, so `packed.Id` only
    /// names the file in the error. Test cases come from the packed item, and a null list becomes
    /// empty. Excel and the content hash come from the packed item.
    /// </summary>
    private static GetBlueprintSnapshotResponse FromPackedBlueprint(PackedContentItem packed, string markdown)
    {
        // A null parse result stops the rebuild with an exception naming the item's markdown file.
        var proseOrNull = BlueprintProseMarkdown.ParseSnapshot(markdown)
                          ?? throw new InvalidOperationException($"'{packed.Id}.md' has no frontmatter or cid — cannot rebuild its prose.");
        // Facets are copied into an ordinal dictionary and then into an ordinal sorted dictionary,
        // so keys order by code point. For example, "Zeta" sorts before "alpha". Unlike the lambda
        // path, a null `Facets` is not guarded here.
        return new GetBlueprintSnapshotResponse
        {
            Prose = new BlueprintSnapshotProseDto
            {
                Id = proseOrNull.Id,
                Slug = proseOrNull.Slug,
                Title = proseOrNull.Title,
                Hub = proseOrNull.Hub,
                Tags = proseOrNull.Tags,
                Description = proseOrNull.Description,
                FrontmatterTitle = proseOrNull.FrontmatterTitle,
                Summary = proseOrNull.Summary,
                Workflow = proseOrNull.Workflow,
                Notes = proseOrNull.Notes,
                TestCases = (packed.TestCases ?? Array.Empty<PackedTestCase>()).Select(c =>
                    new BlueprintTestCaseDto(c.Case, c.Set, c.Expect, c.Tolerance)).ToList(),
                Facets = new SortedDictionary<string, string>(
                    new Dictionary<string, string>(proseOrNull.Facets, StringComparer.Ordinal), StringComparer.Ordinal),
            },
            Excel = packed.Excel,
            ContentHash = packed.ContentHash,
        };
    }

    /// <summary>
    /// Rebuilds a lambda almost entirely from markdown, and the packed item contributes only Excel
    /// and the content hash. Parsed test cases become examples carrying invocation, expected value
    /// and tolerance. Parsed parameters keep their name, unit and description.
    /// </summary>
    private static GetLambdaSnapshotResponse FromPackedLambda(PackedContentItem packed, string markdown)
    {
        // Uses the same null-parse failure as the blueprint path, naming the markdown file.
        var proseOrNull = LambdaProseMarkdown.Parse(markdown)
                          ?? throw new InvalidOperationException($"'{packed.Id}.md' has no frontmatter or cid — cannot rebuild its prose.");
        // A null or empty slug falls back to the id, so id "abc" with no slug yields slug "abc".
        // Null facets become an empty ordinal-sorted map.
        return new GetLambdaSnapshotResponse
        {
            Prose = new LambdaSnapshotProseDto
            {
                Id = proseOrNull.Id,
                Slug = string.IsNullOrEmpty(proseOrNull.Slug) ? proseOrNull.Id : proseOrNull.Slug,
                Title = proseOrNull.Title,
                Hub = proseOrNull.Hub,
                Tags = proseOrNull.Tags,
                Description = proseOrNull.Description,
                Parameters = proseOrNull.Parameters.Select(p => new LambdaParameterDto
                {
                    Name = p.Name,
                    Unit = p.Unit,
                    Description = p.Description,
                }).ToList(),
                Examples = proseOrNull.TestCases.Select(t => new LambdaSnapshotExampleDto
                {
                    Invocation = t.Invocation,
                    Expected = t.Expected,
                    Tolerance = t.Tolerance,
                }).ToList(),
                Workflow = proseOrNull.Workflow,
                Notes = proseOrNull.Notes,
                Facets = new SortedDictionary<string, string>(
                    new Dictionary<string, string>(proseOrNull.Facets ?? new Dictionary<string, string>(),
                        StringComparer.Ordinal), StringComparer.Ordinal),
            },
            Excel = packed.Excel,
            ContentHash = packed.ContentHash,
        };
    }
}
