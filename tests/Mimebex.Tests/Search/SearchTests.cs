/*
 * Exercises a generic full-text search index through its builder, covering analyzed text search,
 * reindex and removal, title-boosted ranking, paging, exact filters, fuzzy matching with an
 * any-word retry, fallbacks for bad or long queries, analyzer choice and container registration.
 * Most tests build their index with the Index helper, which puts each document into the static
 * Store that the document resolver reads back by id. Store is shared by every test and never
 * cleared, so documents with the same id overwrite one another across tests.
 */
using Lucene.Net.Analysis.Core;
using Lucene.Net.Util;
using Microsoft.Extensions.DependencyInjection;
using Mimebex.Search.Abstractions;
using Mimebex.Search.DependencyInjection;
using Mimebex.Search.Indexing;
using Mimebex.Search.Models;

namespace Mimebex.Tests.Search;

public class SearchTests
{
    /// <summary>
    /// Tags is a params array, so positional arguments after Category become tags: new Doc("a",
    /// "rate", "x", "IPR", "oil", "vogel") has Category "IPR" and tags oil and vogel.
    /// </summary>
    private sealed record Doc(string Id, string Title, string Body, string Category = "pvt", params string[] Tags) : ISearchDocument;

    /// <summary>
    /// The resolver looks hit ids up here, so a document missing from Store makes Store[id] throw
    /// KeyNotFoundException during a search.
    /// </summary>
    private static readonly Dictionary<string, Doc> Store = new();

    /// <summary>
    /// Docs are stored before Build and indexed after it, with title boosted three times over body.
    /// </summary>
    private static ISearchIndex<Doc> Index(Func<SearchIndexBuilder<Doc>, SearchIndexBuilder<Doc>>? extra = null, params Doc[] docs)
    {
        foreach (var d in docs) Store[d.Id] = d;
        var builder = new SearchIndexBuilder<Doc>()
            .WithTextField("title", d => d.Title, boost: 3f)
            .WithTextField("body", d => d.Body)
            .WithKeywordField("category", d => d.Category)
            .WithMultiValueField("tags", d => d.Tags)
            .InMemory()
            .WithDocumentResolver(id => Store[id]);
        // extra gets the configured builder and returns the one to build, so a second
        // WithDocumentResolver call in extra is applied after the default resolver.
        var index = (extra?.Invoke(builder) ?? builder).Build();
        index.IndexMany(docs);
        return index;
    }

    /// <summary>
    /// Ids are kept in hit order, so assertions check ranking as well as membership.
    /// </summary>
    private static string[] Ids(ISearchIndex<Doc> index, SearchQuery query) =>
        index.Search(query).Hits.Select(h => h.Document.Id).ToArray();

    [Fact]
    public void Search_FindsByAnalyzedWordIgnoringCase_AndReindexReplacesRemoveDeletes()
    {
        using var index = Index(null, new Doc("s1", "Bubble Point Pressure", "Standing correlation"), new Doc("s2", "Gas Viscosity", "Lee Gonzalez Eakin"));

        Assert.Equal(new[] { "s1" }, Ids(index, SearchQuery.ForText("pressure")));

        // Indexing the same id replaces the old entry: Count stays 2 and the old title word
        // "pressure" no longer matches.
        index.Index(new Doc("s1", "Formation Volume Factor", "Standing correlation"));
        Assert.Equal(2, index.Count);
        Assert.Empty(Ids(index, SearchQuery.ForText("pressure")));

        index.Remove("s2");
        Assert.Null(index.GetById("s2"));
        Assert.Equal(1, index.Count);
    }

    [Fact]
    public void ACommitDuringASearch_LeavesThatSearchItsReader()
    {
        // The resolver indexes a third document mid-search; with auto-commit that reopens the searcher.
        ISearchIndex<Doc>? index = null;
        // The lambda captures index before it is assigned, which works because the resolver only
        // runs during Search; the first resolve sees Count 2 and adds z3, and later resolves see 3
        // and skip.
        index = Index(b => b.WithDocumentResolver(id =>
        {
            if (index!.Count == 2) index.Index(new Doc("z3", "late", "x"));
            return Store[id];
        }), new Doc("z1", "gas lift", "x"), new Doc("z2", "gas lift valve", "x"));

        // z3 holds no "lift", so the search still returns its two hits while the index grows to
        // three.
        Assert.Equal(2, index.Search(SearchQuery.ForText("lift")).Hits.Count);
        Assert.Equal(3, index.Count);
        index.Dispose();
    }

    [Fact]
    public void Ranking_TitleBoostWins_AndPagingKeepsTotalCount()
    {
        // "choke" is in the title of one document and the body of the other, so the title boost
        // ranks "title" first.
        using var index = Index(null, new Doc("body", "flow rate", "choke"), new Doc("title", "choke", "flow rate"));

        var all = index.Search(SearchQuery.ForText("choke"));
        Assert.Equal(new[] { "title", "body" }, all.Hits.Select(h => h.Document.Id));
        Assert.True(all.Hits[0].Score > all.Hits[1].Score);

        // Skip 1 with MaxResults 1 returns only the second-ranked hit, while TotalCount still
        // counts both matches.
        var page2 = index.Search(new SearchQuery { Text = "choke", Skip = 1, MaxResults = 1 });
        Assert.Equal(("body", 2), (page2.Hits.Single().Document.Id, page2.TotalCount));
    }

    [Fact]
    public void Filters_AreExactUnanalyzedTerms_OnKeywordAndMultiValueFields()
    {
        using var index = Index(null,
            new Doc("a", "rate", "x", "IPR", "oil", "vogel"),
            new Doc("b", "rate", "x", "ipr", "gas"));

        // Filters match exactly, so "ipr" finds b but not a's "IPR", and a filter with no Text
        // still returns its matches.
        Assert.Equal(new[] { "b" }, Ids(index, new SearchQuery { Text = "rate", Filters = new Dictionary<string, string> { ["category"] = "ipr" } }));
        Assert.Equal(new[] { "a" }, Ids(index, new SearchQuery { Filters = new Dictionary<string, string> { ["tags"] = "vogel" } }));
        Assert.Empty(Ids(index, new SearchQuery { Filters = new Dictionary<string, string> { ["tags"] = "Vogel" } }));
    }

    [Fact]
    public void Fuzzy_LongWordsTolerateTwoEditsShortOnlyOne_PlainSyntaxDoesNot()
    {
        using var index = Index(null, new Doc("c", "choke", "gilbert"), new Doc("p", "pressure", "bubble"));

        // "presure" is one deletion from "pressure" and matches only with FuzzyMatch.
        Assert.Equal(new[] { "p" }, Ids(index, new SearchQuery { Text = "presure", FuzzyMatch = true }));
        Assert.Empty(Ids(index, SearchQuery.ForText("presure")));
        Assert.Equal(new[] { "c" }, Ids(index, new SearchQuery { Text = "chokexy", FuzzyMatch = true }));  // 7 letters: 2 edits
        Assert.Empty(Ids(index, new SearchQuery { Text = "chokxy", FuzzyMatch = true }));                  // 6 letters: 1 edit
    }

    [Fact]
    public void Fuzzy_NoHitForAllWords_RetriesWithAnyWord()
    {
        using var index = Index(null, new Doc("pb", "pressure", "bubble"), new Doc("p", "pressure", "dew"));

        Assert.Equal(new[] { "pb" }, Ids(index, new SearchQuery { Text = "pressure bubble", FuzzyMatch = true }));
        // "xyzzy" matches nothing, so no document has every word and the retry with any word
        // returns both; Order sorts the ids because their ranking is not asserted.
        Assert.Equal(new[] { "p", "pb" }, Ids(index, new SearchQuery { Text = "pressure xyzzy", FuzzyMatch = true }).Order());
    }

    [Fact]
    public void ErrorPaths_BadSyntaxFallsBackToEscaped_EmptyIndex_MissingResolver()
    {
        using var index = Index(null, new Doc("r", "rate", "gilbert"));
        // The unbalanced parenthesis would break query syntax, yet the search still finds "rate".
        Assert.Equal(new[] { "r" }, Ids(index, SearchQuery.ForText("rate (")));

        using var empty = Index(null);
        var none = empty.Search(SearchQuery.ForText("rate"));
        Assert.Equal((0, 0, TimeSpan.Zero), (none.Hits.Count, none.TotalCount, none.SearchTime));

        // The builder has a title field but no resolver, and Build throws
        // InvalidOperationException.
        Assert.Throws<InvalidOperationException>(() => new SearchIndexBuilder<Doc>().WithTextField("title", d => d.Title).Build());
    }

    [Fact]
    public void LongQuery_IsCutBackToAWholeWordWithin200Chars()
    {
        using var index = Index(null, new Doc("c", "choke", "x"), new Doc("p", "pressure", "x"));
        // The text is "choke ", 299 characters of "zz" words and " pressure", 314 in all; cutting
        // it back to a whole word within 200 characters drops "pressure", so only c matches.
        var text = "choke " + string.Join(' ', Enumerable.Repeat("zz", 100)) + " pressure";

        Assert.Equal(new[] { "c" }, Ids(index, SearchQuery.ForText(text)));
    }

    [Fact]
    public void Analyzer_ChosenOneIsUsedForIndexAndQuery()
    {
        var doc = new Doc("w", "Z-Factor", "x");
        using var standard = Index(null, doc);
        // WhitespaceAnalyzer keeps "Z-Factor" as one unlowercased token, so "factor" misses, while
        // the full "Z-Factor" query matches because it is analyzed the same way.
        using var whitespace = Index(b => b.WithAnalyzer(new WhitespaceAnalyzer(LuceneVersion.LUCENE_48)), doc);

        Assert.Equal(new[] { "w" }, Ids(standard, SearchQuery.ForText("factor")));
        Assert.Empty(Ids(whitespace, SearchQuery.ForText("factor")));
        Assert.Equal(new[] { "w" }, Ids(whitespace, SearchQuery.ForText("Z-Factor")));
    }

    [Fact]
    public void AddSearchIndex_ResolvesOneIndexFromTheContainer()
    {
        Store["d"] = new Doc("d", "decline", "arps");
        // AutoCommit is on, so the document indexed below is searchable without an explicit
        // commit.
        using var provider = new ServiceCollection()
            .AddSearch(o => o.AutoCommit = true)
            .AddSearchIndex<Doc>("docs", b => b.WithTextField("title", d => d.Title).WithDocumentResolver(id => Store[id]))
            .BuildServiceProvider();

        var index = provider.GetRequiredService<ISearchIndex<Doc>>();
        index.Index(Store["d"]);

        // Resolving the index twice yields the same instance, so it is registered as a single
        // shared index.
        Assert.Same(index, provider.GetRequiredService<ISearchIndex<Doc>>());
        Assert.Equal(new[] { "d" }, Ids(index, SearchQuery.ForText("decline")));
    }
}
