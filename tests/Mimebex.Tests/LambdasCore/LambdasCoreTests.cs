/*
 * Checks the lambda-pack core: a pack rendered to a markdown page and parsed back, expected-value
 * cells and tolerances, example comparison, flattening of results, the detail document, lookup in
 * the in-memory provider, snippet subjects and the package hash. Most tests build input with Pack,
 * which fills every section with one metadata set, one lambda, one parameter and one test case, so
 * each field can be checked after a round trip. The cache test uses Repo as both repository and
 * catalog and counts its loads to show that results are reused.
 */
using Mimebex.Excel.Core;
using Mimebex.Excel.Core.Snapshots;
using Mimebex.Excel.Lambdas.Core;
using Mimebex.Excel.Lambdas.Core.Canonical;

namespace Mimebex.Tests.LambdasCore;

public class LambdasCoreTests
{
    /// <summary>
    /// Builds a full pack from an id and an optional formula. The formula argument lets the hash
    /// test change one pack's content while the rest stays equal. The lambda description holds a
    /// pipe, so the rendered table has to deal with it.
    /// </summary>
    static ExcelLambdaPack Pack(string id, string formula = "=LAMBDA(rs, 0.972 + 0.000147*rs^1.175)") => new()
    {
        Id = id,
        SourceContent = "",
        Metadata = new ExcelLambdaMetadata
        {
            Id = id, Cid = id, Hub = "pvt", Tags = ["oil", "fvf"],
            Title = "BO.STANDING", Description = "Oil FVF", Slug = "bo-standing",
        },
        Docs = new ExcelLambdaDocs { Title = "BO.STANDING", Description = "Oil FVF by Standing." },
        Lambdas = [new ExcelLambda { Name = "BO.STANDING", Formula = formula, Description = "a|b" }],
        Parameters = [new ExcelLambdaParameter { Name = "rs", Unit = "scf/STB", Description = "Solution GOR" }],
        TestCases = [new ExcelLambdaTestCase { Invocation = "BO.STANDING(500)", Expected = [1.2], Tolerance = 0.05 }],
    };

    [Fact]
    public void RenderedPackReadsBackAsTheSamePage()
    {
        var page = ExcelLambdaPackMarkdown.Render(Pack("po.lm.pvt.bo"));

        // Line endings are switched to CRLF before parsing, so the parser has to accept the page
        // in either style.
        var fields = LambdaProseMarkdown.Parse(page.Replace("\n", "\r\n"))!;

        Assert.Equal(("po.lm.pvt.bo", "bo-standing", "BO.STANDING", "pvt"), (fields.Id, fields.Slug, fields.Title, fields.Hub));
        Assert.Equal(["oil", "fvf"], fields.Tags);
        Assert.Equal("Oil FVF by Standing.", fields.Description);
        Assert.Equal(new LambdaProseMarkdown.Parameter("rs", "scf/STB", "Solution GOR"), Assert.Single(fields.Parameters));
        // Expected values and tolerance come back as text: the array [1.2] and tolerance 0.05 are
        // read as "1.2" and "0.05".
        Assert.Equal(new LambdaProseMarkdown.TestCase("BO.STANDING(500)", "1.2", "0.05"), Assert.Single(fields.TestCases));
        // The pipe inside the comment must not split the Lambdas row.
        Assert.Contains("| BO.STANDING | =LAMBDA(rs, 0.972 + 0.000147*rs^1.175) | a b |", page);
    }

    [Fact]
    public void PageWithoutCidOrFrontmatterIsNotALambda()
    {
        // A body with no front-matter block, and a front-matter block that holds only a hub, both
        // give null rather than a partial result.
        Assert.Null(LambdaProseMarkdown.Parse("# Title\n\n## Description\n\nx"));
        Assert.Null(LambdaProseMarkdown.Parse("---\nhub: pvt\n---\n# T\n"));
    }

    [Fact]
    public void ExpectedCellSyntax()
    {
        // Semicolons and commas both separate values, and square or curly brackets both enclose
        // them, so "[1; 2, 3]" gives 1, 2, 3.
        Assert.Equal([1, 2, 3], LambdaExpectedValues.Parse("[1; 2, 3]")!);
        Assert.Equal([23.7, 22.1], LambdaExpectedValues.Parse("{23.7, 22.1}")!);
        // A non-number, mismatched brackets, an unbracketed comma list and an empty list all give
        // null, never a partial array.
        Assert.Null(LambdaExpectedValues.Parse("[1, x]"));
        Assert.Null(LambdaExpectedValues.Parse("[1, 2}"));
        Assert.Null(LambdaExpectedValues.Parse("1,234"));
        Assert.Null(LambdaExpectedValues.Parse("[]"));
        // A blank tolerance falls back to 0.01, but unparseable text gives 0, so only the blank
        // case gets the default.
        Assert.Equal(0.01, LambdaExpectedValues.Tolerance(" "));
        Assert.Equal(0, LambdaExpectedValues.Tolerance("abc"));
    }

    [Fact]
    public void CompareIsInclusiveAndCountsValues()
    {
        var example = new LambdaExample("F(1)", "2", "0.5");
        // Expected 2 with tolerance 0.5: 2.5 is exactly 0.5 away and passes, which shows the bound
        // is inclusive; 2.6 fails.
        Assert.True(example.Compare([2.5]).Passed);
        Assert.False(example.Compare([2.6]).Passed);
        // A count mismatch fails before any value is compared, and the reason lists the returned
        // values.
        var (passed, reason) = example.Compare([1, 2]);
        Assert.False(passed);
        Assert.Equal("Returned 2 value(s), expected 1 ([1, 2])", reason);
    }

    [Fact]
    public void ResultsFlattenRowMajorAndOnlyWhenAllNumeric()
    {
        // A 2x2 array is read row by row: {{1,2},{3,4}} gives 1, 2, 3, 4.
        Assert.Equal([1, 2, 3, 4], LambdaExpectedValues.Flatten(new object[,] { { 1.0, 2.0 }, { 3.0, 4.0 } })!);
        // A single string in the array, or a null result, makes the whole flatten return null.
        Assert.Null(LambdaExpectedValues.Flatten(new object[] { 1.0, "x" }));
        Assert.Null(LambdaExpectedValues.Flatten(null));
    }

    [Fact]
    public void DocumentAppendsLambdasTableWithFilePrefixesStripped()
    {
        var detail = new LambdaDetail
        {
            Listing = new LambdaListing { Id = "po.lm.x", Slug = "x", Title = "ADD1", Hub = "util" },
            Description = "Adds one.",
            Entries = [new NamedRange { Name = "ADD1", RefersTo = "=_xlfn.LAMBDA(_xlpm.x, _xlpm.x+1)" }],
        };

        // The _xlfn. and _xlpm. prefixes in the stored formula are removed in the rendered table,
        // leaving =LAMBDA(x, x+1).
        var doc = LambdaMarkdownDocument.Render(detail);
        Assert.Contains("# ADD1\n\n## Description\n\nAdds one.\n", doc);
        Assert.Contains("| ADD1 | =LAMBDA(x, x+1) |", doc);

        // Prose that already has its own Lambdas section is left as it is.
        var own = detail with { Markdown = "# ADD1\r\n\r\n## Lambdas\r\n\r\n| Name | RefersTo |\r\n" };
        // When the markdown already has a Lambdas heading, the output is that markdown with CRLF
        // turned into LF and nothing appended.
        Assert.Equal("# ADD1\n\n## Lambdas\n\n| Name | RefersTo |\n", LambdaMarkdownDocument.Render(own));
    }

    [Fact]
    public async Task ProviderFindsBySlugAndSearchesTags()
    {
        // Each item gets the upper-cased id as its title and a single tag.
        LambdaItem Item(string id, string slug, string tag) => new(
            new LambdaDetail { Listing = new LambdaListing { Id = id, Slug = slug, Title = id.ToUpperInvariant(), Tags = [tag] } },
            ExcelStateSnapshot.Empty);
        var provider = new InMemoryLambdaProvider([Item("a", "alpha", "gas"), Item("b", "beta", "oil")]);

        // Slug lookup ignores case, so "BETA" finds slug "beta", and a blank key returns null.
        Assert.Equal("b", (await provider.GetAsync("BETA"))!.Listing.Id);
        Assert.Null(await provider.GetAsync(" "));
        // Tag search also ignores case, and only item a carries the gas tag.
        Assert.Equal(["a"], (await provider.ListAsync("GAS")).Select(l => l.Id));
        Assert.Equal(2, (await provider.ListDetailsAsync()).Count);
    }

    [Fact]
    public void SnippetSubjectDropsExamplesThatDoNotParse()
    {
        var detail = new LambdaDetail
        {
            Listing = new LambdaListing { Id = "i", Slug = "s", Title = "Title" },
            Entries = [new NamedRange { Name = "F", RefersTo = "=LAMBDA(x,x)", Comment = "c" }],
            Examples = [new LambdaExample("F(1)", "1.50", ""), new LambdaExample("F(2)", "n/a", "")],
        };

        // The name comes from the first entry, and here the description comes from the listing
        // title.
        var subject = detail.ToSnippetSubject()!;

        Assert.Equal("F", subject.Name);
        Assert.Equal("Title", subject.Description);
        // Expected text is reformatted, so "1.50" becomes "1.5", and the "n/a" example is dropped
        // because it does not parse.
        Assert.Equal("1.5", Assert.Single(subject.Examples).ExpectedResult);
        // With no entries the conversion returns null.
        Assert.Null((detail with { Entries = [] }).ToSnippetSubject());
    }

    /// <summary>
    /// Serves the same pack array on every GetAllAsync call and counts those calls in Loads.
    /// GetByIdAsync and SearchAsync throw, so the test fails if the cache calls them.
    /// </summary>
    sealed class Repo(params ExcelLambdaPack[] packs) : ILambdaRepository, ILambdaCatalog
    {
        public int Loads;
        public Task<IReadOnlyList<ExcelLambdaPack>> GetAllAsync(CancellationToken ct = default) { Loads++; return Task.FromResult<IReadOnlyList<ExcelLambdaPack>>(packs); }
        public Task<ExcelLambdaPack?> GetByIdAsync(string id, CancellationToken ct = default) => throw new NotSupportedException();
        public Task<LambdaSearchResult> SearchAsync(LambdaSearchQuery q, CancellationToken ct = default) => throw new NotSupportedException();
        public Task<IReadOnlyList<string>> GetCategoriesAsync(CancellationToken ct = default) => Task.FromResult<IReadOnlyList<string>>(["PVT"]);
        public Task<IReadOnlyList<string>> GetTagsAsync(CancellationToken ct = default) => Task.FromResult<IReadOnlyList<string>>(["oil"]);
    }

    [Fact]
    public async Task PackageHashIgnoresRepositoryOrderButNotFormulas()
    {
        var repo = new Repo(Pack("a"), Pack("B"));
        var cache = new LambdaPackageCache(repo, repo);
        var version = await cache.GetVersionAsync();
        // Two GetPackageAsync calls return the same instance and the repository is read only once
        // for the version and both packages.
        Assert.Same(await cache.GetPackageAsync(), await cache.GetPackageAsync());
        Assert.Equal(1, repo.Loads);
        Assert.Equal(2, version.Count);
        // The hash is a 256-bit digest written as 64 lowercase hex characters.
        Assert.Matches("^[0-9a-f]{64}$", version.Hash);

        var swapped = new Repo(Pack("B"), Pack("a"));
        // The hash does not change when the repository returns the same packs in the other order.
        Assert.Equal(version.Hash, (await new LambdaPackageCache(swapped, swapped).GetVersionAsync()).Hash);

        var changed = new Repo(Pack("a"), Pack("B", "=LAMBDA(x, x)"));
        // Changing one formula changes the hash, so formula text is part of what is hashed.
        Assert.NotEqual(version.Hash, (await new LambdaPackageCache(changed, changed).GetVersionAsync()).Hash);
    }
}
