/*
 * Tests take lambda and blueprint content packs from packing to reading back, in the same form as
 * embedded resources: items and their markdown travel as gzip-compressed camelCase JSON. The tests
 * then assemble the packs, map them to catalogue items, the lambda provider or the blueprint
 * repository, and check the projection to a pack and the pack summary hash. Prose and categories
 * are read from the markdown front matter and sections, while formulas come from the Excel
 * snapshot.
 */
using System.IO.Compression;
using System.Text.Json;
using Mimebex.Content.V2.Packs;
using Mimebex.Excel.Core;
using Mimebex.Excel.Core.Snapshots;
using Mimebex.Excel.Core.Snapshots.Wire;
using Mimebex.PO.Web.Api.Contracts.Common;
using Mimebex.PO.Web.Module.Blueprints.Contracts.V2;
using Mimebex.PO.Web.Module.Lambdas.Contracts.V2;

namespace Mimebex.Tests.ContentV2Packs;

public class ContentV2PacksTests
{
    /// <summary>
    /// The front matter supplies cid, hub, tags and slug. The second test-case row has an Expected
    /// value that is not a number.
    /// </summary>
    const string LambdaPage = """
        ---
        cid: po.lm.pvt.bo
        hub: pvt
        tags: [oil, fvf]
        slug: bo-standing
        ---

        # BO.STANDING

        ## Description

        Oil FVF by Standing.
        Uses Rs.
        ## Details
        More.

        ## Parameters

        | Name | Unit | Description |
        |------|------|-------------|
        | rs | scf/STB | Solution GOR |

        ## Test Cases

        | Invocation | Expected | Tolerance |
        |------------|----------|-----------|
        | BO.STANDING(500) | 1.2 | 0.05 |
        | BO.STANDING(0) | oops | |
        """;

    // As the wire may deliver the names, storage prefixes included.
    static ExcelStateSnapshotDto Excel(params NamedRange[] names) =>
        new() { Names = [.. names.Select(n => new NamedRangeDto { Name = n.Name, RefersTo = n.RefersTo })] };

    /// <summary>
    /// The three names are a LAMBDA with a storage-prefixed LET, a plain cell range and a ".SI"
    /// constant.
    /// </summary>
    static GetLambdaSnapshotResponse Lambda() => new()
    {
        Prose = new LambdaSnapshotProseDto { Id = "po.lm.pvt.bo", Slug = "bo-standing", Title = "BO.STANDING" },
        Excel = Excel(
            new NamedRange { Name = "BO.STANDING", RefersTo = "=LAMBDA(rs,_xlfn.LET(a,rs,0.972+0.000147*a^1.175))" },
            new NamedRange { Name = "Table1", RefersTo = "=Sheet1!$A$1" },
            new NamedRange { Name = "rs.si", RefersTo = "=0.178" }),
        ContentHash = "h1",
    };

    static byte[] Gzip<T>(T value)
    {
        using var output = new MemoryStream();
        // leaveOpen keeps output usable, and the inner using scope disposes the gzip stream before
        // ToArray so the final compressed block is flushed.
        using (var gzip = new GZipStream(output, CompressionLevel.Optimal, leaveOpen: true))
            gzip.Write(JsonSerializer.SerializeToUtf8Bytes(value, new JsonSerializerOptions { PropertyNamingPolicy = JsonNamingPolicy.CamelCase }));
        return output.ToArray();
    }

    [Fact]
    public async Task LambdaPack_TravelsGzippedAndComesBackAsAProviderItem()
    {
        var package = new LambdaSnapshotPackageResponse { Hash = "", CreatedAt = "", Lambdas = [Lambda()] };
        // Pack splits the package into packed items and a markdown dictionary keyed by item id.
        // The callback supplies each item's page.
        var (packed, docs) = ContentPackShapes.Lambdas.Pack(package, _ => LambdaPage);

        // The same read path as the embedded resources: gzip JSON, camelCase names.
        var assembled = ContentPackShapes.Lambdas.Assemble(
            GzipPackageResource.Load<PackedContentPackage>(Gzip(packed)),
            GzipPackageResource.Load<Dictionary<string, string>>(Gzip(docs)));

        var lambda = Assert.Single(assembled.Lambdas);
        // The hub comes from the page's front matter, because the prose object has none.
        Assert.Equal(("bo-standing", "pvt"), (lambda.Prose.Slug, lambda.Prose.Hub));
        Assert.Equal(["pvt"], assembled.Categories);
        var item = LambdaPackMapping.ToItem(lambda, docs[lambda.Prose.Id]);
        var provider = new Mimebex.Excel.Lambdas.Core.InMemoryLambdaProvider([item]);
        // A name written with a hyphen still resolves the dotted title.
        var detail = await provider.GetAsync("BO-STANDING");

        Assert.NotNull(detail);
        // Summary stops at the first heading; ".SI" names come first; the plain range is dropped.
        Assert.Equal("Oil FVF by Standing. Uses Rs.", detail!.Listing.Summary);
        Assert.Equal(["rs.si", "BO.STANDING"], detail.Listing.Names);
        Assert.Equal("=LAMBDA(rs,LET(a,rs,0.972+0.000147*a^1.175))", item.Snapshot.Names[0].RefersTo);
    }

    [Fact]
    public void LambdaProjection_SkipsUnreadableExpectationsAndDefaultsTolerance()
    {
        // The first example has no tolerance, the second has an unreadable tolerance and the third
        // has an unreadable expectation.
        var withExamples = Lambda() with
        {
            Prose = Lambda().Prose with
            {
                Examples =
                [
                    new() { Invocation = "A(1)", Expected = "1.2" },
                    new() { Invocation = "A(2)", Expected = "2", Tolerance = "x" },
                    new() { Invocation = "A(3)", Expected = "oops" },
                ],
            },
        };

        var pack = LambdaPackProjection.ToPack(withExamples);

        // The A(3) example is dropped. A missing tolerance defaults to 0.01, and an unreadable one
        // becomes 0.0.
        Assert.Equal([0.01, 0.0], pack.TestCases.Select(t => t.Tolerance));
        // Entries keep the ".SI" names, first.
        Assert.Equal(["rs.si", "BO.STANDING"], pack.Lambdas.Select(l => l.Name));
        // The storage prefixes are stripped, as in the catalogue item.
        Assert.Equal("=LAMBDA(rs,LET(a,rs,0.972+0.000147*a^1.175))", pack.Lambdas[1].Formula);
        // Without a hub the category falls back to "Uncategorized".
        Assert.Equal("Uncategorized", pack.Metadata.Category);
        Assert.Contains("BO.STANDING", pack.SourceContent);
    }

    [Fact]
    public void Assemble_NamesTheItemWhoseMarkdownIsMissing()
    {
        var packed = new PackedContentPackage { Items = [new PackedContentItem { Id = "po.bp.x", Excel = new(), ContentHash = "h" }] };

        var ex = Assert.Throws<InvalidOperationException>(() => ContentPackShapes.Blueprints.Assemble(packed, new Dictionary<string, string>()));

        // The error names the markdown file it expected, formed from the item id plus ".md".
        Assert.Contains("'po.bp.x.md'", ex.Message);
    }

    [Fact]
    public async Task BlueprintPack_KeepsPackedTestCasesAndResolvesByCid()
    {
        const string page = "---\ncid: po.bp.rate\nhub: dca\nslug: rate-table\n---\n\n# Rate table\n\n## Description\n\nArps rates.\n\n## Notes\n\nDays.\n";
        var packed = new PackedContentPackage
        {
            Items = [new PackedContentItem
            {
                Id = "po.bp.rate",
                TestCases = [new PackedTestCase("c1", "qi=100", "q=90", "1%")],
                Excel = ExcelStateSnapshotMapping.ToDto(new ExcelStateSnapshot(
                    [new SheetState("Rates", [new CellState("B2", null, "SUM(A1:A3)", null)], [], new Dictionary<int, double>(), new Dictionary<int, double>())],
                    [])),
                ContentHash = "h",
            }],
        };

        var package = ContentPackShapes.Blueprints.Assemble(packed, new Dictionary<string, string> { ["po.bp.rate"] = page });
        var repository = PackExcelBlueprintRepository.Over(() => package.Blueprints);
        // The id is matched case-insensitively.
        var blueprint = await repository.GetByIdAsync("PO.BP.RATE");
        var item = BlueprintPackMapping.ToItem(package.Blueprints[0], page);

        Assert.Equal(new BlueprintTestCaseDto("c1", "qi=100", "q=90", "1%"), Assert.Single(package.Blueprints[0].Prose.TestCases));
        // The blueprint's Id is the slug, and the hub is upper-cased into the category.
        Assert.Equal(("rate-table", "DCA"), (blueprint!.Id, blueprint.Metadata.Category));
        // B2 lands at zero-based row 1, column 1 of the canonical sheet.
        var cell = Assert.Single(blueprint.Sheet.Cells);
        Assert.Equal((1, 1, "=SUM(A1:A3)"), (cell.Row, cell.Column, cell.Value));
        // The shape spans 2 rows and 2 columns, because B2 is the only cell.
        Assert.Equal(("Rates", 2, 2), (item.Detail.Shape.TargetSheet, item.Detail.Shape.Rows, item.Detail.Shape.Columns));
        // The Description and Notes section bodies are joined with a blank line.
        Assert.Equal("Arps rates.\n\nDays.", item.Detail.DisplayDescription);
    }

    [Fact]
    public void PackHash_IgnoresItemOrderButNotFieldBoundaries()
    {
        var forward = ContentPackSummary.Hash([("a", "1"), ("b", "2")]);

        // The hash of the same pairs is the same in either order.
        Assert.Equal(forward, ContentPackSummary.Hash([("b", "2"), ("a", "1")]));
        // Moving a character across the id/hash boundary changes the hash.
        Assert.NotEqual(ContentPackSummary.Hash([("ab", "c")]), ContentPackSummary.Hash([("a", "bc")]));
        Assert.Equal(64, forward.Length);
        // Blank entries and case-insensitive duplicates are dropped and the rest are sorted: "b",
        // "B", " ", "a" gives "a", "b".
        Assert.Equal(["a", "b"], ContentPackSummary.Distinct(["b", "B", " ", "a"]));
    }
}
