using System.Reflection;
using System.Text;
using Mimebex.Excel.FunctionDocs.Core;
using Mimebex.Excel.Functions.Core;

namespace Mimebex.Tests.FunctionDocsCore;

public class FunctionDocsCoreTests
{
    /// <summary>
    /// One fixture that covers most parser features at once: a facet key written as "Level", a
    /// description split by a blank line, a backticked parameter name, an empty Units cell, a
    /// bracketed optional parameter and an empty trailing reference bullet. Raw-string rules strip
    /// the closing delimiter's indentation from every line, so the frontmatter fences start at
    /// column zero.
    /// </summary>
    private const string PbDoc = """
        ---
        cid: po.fn.pvt.pb.standing
        hub: pvt
        tags: [oil, bubble-point]
        function: PO.PVT.Pb.ByStanding
        category: PO.PVT
        slug: po.fn.pvt.pb.standing
        facets:
          Level: basic
        ---
        # Bubble point (Standing)

        ## Description
        Calculates bubble point pressure.
        Uses Standing (1947).

        Valid for black oils only.

        ## Syntax
        ```excel
        =PO.PVT.Pb.ByStanding(Rs, T, [BiasMode])
        ```

        ## Parameters
        | Name | Description | Units |
        |------|-------------|-------|
        | `Rs` | Solution GOR | scf/STB |
        | T | Temperature | |
        | BiasMode | Bias mode | |

        ## Theory
        Empirical fit.

        ## References
        - Standing, M.B., 1947
        - 
        """;

    /// <summary>
    /// Builds a minimal doc whose id, function, title and slug are all the given id. The cid and
    /// hub are filled so every identity field is present. The description is set on both the doc
    /// and its metadata, so text search and the composite-precedence test can tell sources apart by
    /// it.
    /// </summary>
    private static FunctionDoc Doc(string id, string category, string description = "", params string[] tags) => new()
    {
        Id = id,
        Metadata = new FunctionDocMetadata
        {
            Function = id, Title = id, Category = category, Tags = tags, Description = description,
            Slug = id, Cid = "po.fn.x." + id, Hub = "x"
        },
        Description = description,
        SourceContent = ""
    };

    /// <summary>
    /// Returns the documents in the order passed, which lets the hash test vary only the order.
    /// Lookup by id uses exact, case-sensitive equality and yields null when nothing matches.
    /// </summary>
    private sealed class ListRepository(params FunctionDoc[] docs) : IFunctionDocRepository
    {
        public Task<IReadOnlyList<FunctionDoc>> GetAllAsync(CancellationToken cancellationToken = default) =>
            Task.FromResult<IReadOnlyList<FunctionDoc>>(docs);
        public Task<FunctionDoc?> GetByIdAsync(string id, CancellationToken cancellationToken = default) =>
            Task.FromResult(docs.FirstOrDefault(d => d.Id == id));
    }

    /// <summary>
    /// Overrides only the two manifest-resource members the repository reads. Each stream request
    /// creates a fresh UTF-8 MemoryStream, and an unknown name returns null.
    /// </summary>
    private sealed class ResourceAssembly(Dictionary<string, string> resources) : Assembly
    {
        public override string[] GetManifestResourceNames() => [.. resources.Keys];
        public override Stream? GetManifestResourceStream(string name) =>
            resources.TryGetValue(name, out var text) ? new MemoryStream(Encoding.UTF8.GetBytes(text)) : null;
    }

    [Fact]
    public void Parser_ReadsFrontmatterSectionsParametersAndReferences()
    {
        // The parser's errors become the assertion message, so a failed parse shows why it failed.
        Assert.True(new FunctionDocParser().TryParse(PbDoc, "fallback", out var doc, out var errors), string.Join("\n", errors));

        // The id comes from the frontmatter function key, not from the "fallback" argument.
        Assert.Equal("PO.PVT.Pb.ByStanding", doc!.Id);
        Assert.Equal("Bubble point (Standing)", doc.Title);
        Assert.Equal("PO.PVT", doc.Metadata.Category);
        Assert.Equal(["oil", "bubble-point"], doc.Metadata.Tags);
        // The facet written as "Level" is found under the lowercase key.
        Assert.Equal("basic", doc.Metadata.Facets["level"]);
        Assert.Equal("=PO.PVT.Pb.ByStanding(Rs, T, [BiasMode])", doc.Syntax);
        // First paragraph only: the blank line ends it.
        Assert.Equal("Calculates bubble point pressure. Uses Standing (1947).", doc.Metadata.Description);
        // The backticks around Rs are gone from the parameter name.
        Assert.Equal(["Rs", "T", "BiasMode"], doc.Parameters.Select(p => p.Name));
        Assert.Equal("scf/STB", doc.Parameters[0].Units);
        // An empty Units cell yields null rather than an empty string.
        Assert.Null(doc.Parameters[1].Units);
        Assert.Equal([false, false, true], doc.Parameters.Select(p => p.IsOptional));
        Assert.Equal("Empirical fit.", doc.Theory);
        // The empty "- " bullet is dropped, leaving one reference.
        Assert.Equal(["Standing, M.B., 1947"], doc.References);
        Assert.Equal(FunctionDocSource.Markdown, doc.Source);
    }

    [Fact]
    public void Parser_ReportsEveryMissingIdField_AndRejectsTextWithoutFrontmatter()
    {
        var parser = new FunctionDocParser();
        // The frontmatter has function and category but none of cid, hub or slug.
        const string noIds = "---\nfunction: PO.X\ncategory: PO.Y\n---\n## Description\nText\n";

        Assert.False(parser.TryParse(noIds, "id", out var doc, out var errors));
        Assert.Null(doc);
        // All three missing fields are reported, in the order cid, hub, slug, instead of stopping
        // at the first.
        Assert.Equal(3, errors.Count);
        Assert.Contains("'cid'", errors[0]);
        Assert.Contains("'hub'", errors[1]);
        Assert.Contains("'slug'", errors[2]);

        // Text without a frontmatter block is not parsed at all: Parse returns null.
        Assert.Null(parser.Parse("# Title only\n## Description\nText\n", "PO.X"));
    }

    [Fact]
    public async Task EmbeddedRepository_LoadsMarkdownResources_IdFromLastMarkerWhenNoFunctionKey()
    {
        const string prefix = "Mimebex.Excel.FunctionDocs.Core.FunctionDocs";
        var noFunction = "---\ncid: po.fn.units.convert\nhub: units\ncategory: PO.Units\nslug: s\n---\n## Description\nConverts.\n";
        // Four resources, of which only the two .md files under the prefix are expected to load.
        // The .txt file under the prefix and the .md file outside it are both skipped.
        var assembly = new ResourceAssembly(new()
        {
            [prefix + ".PO.Units.Convert.md"] = noFunction,
            [prefix + ".PO.PVT.Pb.md"] = PbDoc,
            [prefix + ".PO.PVT.Notes.txt"] = PbDoc,
            ["Other.Thing.md"] = PbDoc,
        });
        var repo = new EmbeddedMarkdownFunctionDocRepository(new FunctionDocParser(), assembly, prefix);

        var docs = await repo.GetAllAsync();

        // The units doc has no function key, so its id "PO.Units.Convert" comes from the resource
        // name between the prefix and ".md". The PVT doc takes its id from its function key
        // instead of from "PO.PVT.Pb".
        Assert.Equal(["PO.Units.Convert", "PO.PVT.Pb.ByStanding"], docs.Select(d => d.Id));
        // A second call returns the same list instance, so the loaded list is cached.
        Assert.Same(docs, await repo.GetAllAsync());
        // Lookup by id ignores case.
        Assert.Equal("PO.PVT", (await repo.GetByIdAsync("po.pvt.pb.bystanding"))!.Metadata.Category);
    }

    [Fact]
    public async Task CompositeRepository_MarkdownWinsOverFallbackOnlyWhenEnabled_SortedByCategoryThenId()
    {
        var markdown = new ListRepository(Doc("PO.B.Two", "PO.B", "md"));
        // The fallback repeats the markdown id in lower case with a different description, and
        // adds two ids of its own. As a local function it produces fresh docs on each call.
        IEnumerable<FunctionDoc> Fallback() => [Doc("po.b.two", "PO.B", "udf"), Doc("PO.B.One", "PO.B"), Doc("PO.A.Z", "PO.A")];

        var enabled = new CompositeFunctionDocRepository([markdown], Fallback) { UseMarkdownFiles = true };
        var all = await enabled.GetAllAsync();
        // The merged list is sorted by category, then id. The case-only id collision leaves a
        // single PO.B.Two entry.
        Assert.Equal(["PO.A.Z", "PO.B.One", "PO.B.Two"], all.Select(d => d.Id));
        // With UseMarkdownFiles set, the markdown entry ("md") replaces the fallback one.
        Assert.Equal("md", all[2].Description);

        var disabled = new CompositeFunctionDocRepository([markdown], Fallback);
        // Without UseMarkdownFiles the fallback entry ("udf") is returned, and "PO.B.TWO" still
        // finds it regardless of case.
        Assert.Equal("udf", (await disabled.GetByIdAsync("PO.B.TWO"))!.Description);
    }

    [Fact]
    public async Task Catalog_CombinesTextCategoryAndTagFilters_AndListsDistinctCategories()
    {
        // Bo's category is spelled in lower case to test case-insensitive category handling.
        var catalog = new InMemoryFunctionDocCatalog(new ListRepository(
            Doc("PO.PVT.Pb", "PO.PVT", "Bubble point", "oil", "pb"),
            Doc("PO.PVT.Bo", "po.pvt", "Oil FVF", "oil"),
            Doc("PO.DCA.Rate", "PO.DCA", "Arps bubble", "oil", "pb")));

        // "BUBBLE" matches Pb and the DCA doc. The category filter removes DCA. Both tags must be
        // present, which Pb has. Matching ignores case throughout.
        var hit = await catalog.SearchAsync(new FunctionDocSearchQuery { Text = "BUBBLE", Category = "po.pvt", Tags = ["PB", "oil"] });
        Assert.Equal(["PO.PVT.Pb"], hit.Functions.Select(f => f.Id));
        Assert.Equal(1, hit.TotalCount);

        // "po.pvt" and "PO.PVT" collapse into one category, and the list comes back sorted.
        Assert.Equal(["PO.DCA", "PO.PVT"], await catalog.GetCategoriesAsync());
        // Whitespace-only text applies no filter, so all three docs match.
        Assert.Equal(3, (await catalog.SearchAsync(new FunctionDocSearchQuery { Text = " " })).TotalCount);
    }

    /// <summary>
    /// In row one, hub "date" is the second category segment and "Excel.Functions." is dropped from
    /// the name. In row two, the single-segment category "PVT" becomes hub "pvt" and the
    /// two-segment name is kept whole.
    /// </summary>
    [Theory]
    [InlineData("Excel.Date", "Excel.Functions.DAY", "po.fn.date.day")]
    [InlineData("PVT", "PO.Pb", "po.fn.pvt.po.pb")]
    public void Cid_HubIsSecondCategorySegment_NameDropsFirstTwoSegments(string category, string name, string cid)
    {
        Assert.Equal(cid, FunctionDocCid.Generate(name, FunctionDocCid.ExtractHub(category)));
    }

    [Fact]
    public void CalcEngineMapper_NormalizesCategory_BracketsOptionalParameters()
    {
        // Maps calc-engine metadata, not markdown, into a doc.
        var doc = new FunctionDocFromCalcEngineMapper().CreateFromMetadata(new FunctionMetadata
        {
            Name = "PO.PVT.Pb.Standing",
            Category = "VelneBex.PVT",
            Description = "Bubble point, psia. Standing 1947.",
            Parameters = [new ParameterMetadata { Name = "T", Unit = "F" }, new ParameterMetadata { Name = "Mode", IsOptional = true }]
        });

        // The leading category segment is replaced with "PO".
        Assert.Equal("PO.PVT", doc.Metadata.Category);
        Assert.Equal("po.fn.pvt.pb.standing", doc.Metadata.Cid);
        // The optional parameter is bracketed in the generated syntax; the required one is not.
        Assert.Equal("=PO.PVT.Pb.Standing(T, [Mode])", doc.Syntax);
        // Only the first sentence of the metadata description is kept.
        Assert.Equal("Bubble point, psia.", doc.Metadata.Description);
        Assert.Equal(FunctionDocSource.UdfFallback, doc.Source);
    }

    /// <summary>
    /// The provider returns null for every documentation lookup to simulate a miss, and throws from
    /// GetCategories to simulate a failure.
    /// </summary>
    private sealed class Provider : IFunctionDocumentationProvider
    {
        public Dictionary<string, List<string>> GetFunctionsByCategory() =>
            new() { ["PVT"] = ["A", "B"], ["DCA"] = ["C"] };
        public FunctionDocumentation GetFunctionDocumentation(string functionName) => null!;
        public IEnumerable<string> GetCategories() => throw new InvalidOperationException("down");
    }

    [Fact]
    public async Task Service_FiltersCategoryIgnoringCase_AndTurnsMissesAndErrorsIntoFailures()
    {
        var service = new FunctionDocService(new Provider());

        var pvt = await service.ListFunctions("pvt");
        Assert.True(pvt.Success);
        Assert.Equal(2, pvt.Value!.TotalCount);

        var missing = await service.ListFunctions("EOS");
        Assert.False(missing.Success);
        // The failure lists the available categories in the provider's order.
        Assert.Equal("Category 'EOS' not found. Available categories: PVT, DCA", missing.Error);

        Assert.Equal("Function 'X' not found", (await service.GetFunctionInfo("X")).Error);
        // The exception message "down" is embedded in the error text.
        Assert.Equal("Failed to get categories: down", (await service.GetFunctionCategories()).Error);
    }

    [Fact]
    public async Task PackageCache_HashDoesNotDependOnRepositoryOrder()
    {
        // Each call builds a new repository, catalog and cache, so nothing is shared between the
        // three packages.
        static Task<FunctionDocPackage> Package(params FunctionDoc[] docs)
        {
            var repo = new ListRepository(docs);
            return new FunctionDocPackageCache(repo, new InMemoryFunctionDocCatalog(repo)).GetPackageAsync();
        }

        var a = await Package(Doc("PO.A", "PO.A"), Doc("PO.B", "PO.B"));
        var b = await Package(Doc("PO.B", "PO.B"), Doc("PO.A", "PO.A"));
        // Differs from a only in one description, which must change the hash.
        var c = await Package(Doc("PO.B", "PO.B", "changed"), Doc("PO.A", "PO.A"));

        Assert.Equal(a.Hash, b.Hash);
        Assert.NotEqual(a.Hash, c.Hash);
        // The hash is 64 lowercase hex characters.
        Assert.Matches("^[0-9a-f]{64}$", a.Hash);
    }
}
