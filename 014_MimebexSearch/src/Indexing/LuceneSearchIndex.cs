/*
 * Keeps a Lucene index of documents that stores only each document's id and indexes its mapped
 * fields, and answers searches by turning matched ids back into documents through the supplied
 * resolver. Each write replaces or deletes documents by their "_id" term through one IndexWriter,
 * and commits right away when auto-commit is on. Reads go through one shared IndexSearcher that is
 * opened lazily and reopened on every Commit, so with auto-commit off, searches see the index as
 * it stood at the last refresh. Each read takes its own reference on the searcher's reader and
 * releases it in a finally block, so a concurrent Commit can swap readers without closing one that
 * is still in use.
 */
using System.Diagnostics;
using Lucene.Net.Analysis;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.QueryParsers.Classic;
using Lucene.Net.Search;
using Lucene.Net.Store;
using Directory = Lucene.Net.Store.Directory;
using FieldType = Mimebex.Search.Models.FieldType;
using Lucene.Net.Util;
using Mimebex.Search.Models;

namespace Mimebex.Search.Indexing;

/// <summary>
/// Generic Lucene.NET 48 search index implementation for a document type.
/// Handles indexing, searching, deleting, and managing the Lucene index lifecycle.
/// </summary>
/// <typeparam name="TDocument">The document type to index.</typeparam>
public sealed class LuceneSearchIndex<TDocument> : Abstractions.ISearchIndex<TDocument>, IDisposable
    where TDocument : Abstractions.ISearchDocument
{
    private const string IdFieldName = "_id";
    private const LuceneVersion Version = LuceneVersion.LUCENE_48;

    private readonly Directory _directory;
    private readonly Analyzer _analyzer;
    private readonly IReadOnlyList<FieldMapping<TDocument>> _fieldMappings;
    /// <summary>
    /// Turns a stored id back into a full document, since no other field is stored in the index;
    /// Search drops any hit for which it returns null.
    /// </summary>
    private readonly Func<string, TDocument> _documentResolver;
    private readonly bool _autoCommit;

    private readonly IndexWriter _writer;
    private IndexReader? _reader;
    private IndexSearcher? _searcher;
    private bool _disposed;

    /// <summary>
    /// Guards the _reader and _searcher pair, so GetSearcher and RefreshSearcher never see a
    /// half-replaced searcher.
    /// </summary>
    private readonly object _searcherLock = new();

    internal LuceneSearchIndex(
        Directory directory,
        Analyzer analyzer,
        IReadOnlyList<FieldMapping<TDocument>> fieldMappings,
        Func<string, TDocument> documentResolver,
        bool autoCommit)
    {
        _directory = directory;
        _analyzer = analyzer;
        _fieldMappings = fieldMappings;
        _documentResolver = documentResolver;
        _autoCommit = autoCommit;

        // CREATE_OR_APPEND opens an existing index in the directory or creates a new one if there
        // is none.
        var config = new IndexWriterConfig(Version, _analyzer)
        {
            OpenMode = OpenMode.CREATE_OR_APPEND
        };
        _writer = new IndexWriter(_directory, config);
    }

    /// <inheritdoc />
    public void Index(TDocument document)
    {
        var luceneDocument = CreateLuceneDocument(document);
        var term = new Term(IdFieldName, document.Id);
        // UpdateDocument deletes every document whose "_id" term equals this id and then adds the
        // new one, so indexing the same id twice leaves one copy.
        _writer.UpdateDocument(term, luceneDocument);

        if (_autoCommit)
            Commit();
    }

    /// <inheritdoc />
    public void IndexMany(IEnumerable<TDocument> documents)
    {
        foreach (var document in documents)
        {
            var luceneDocument = CreateLuceneDocument(document);
            var term = new Term(IdFieldName, document.Id);
            _writer.UpdateDocument(term, luceneDocument);
        }

        // The batch commits once after the loop, not after each document, so one refresh covers
        // the whole batch.
        if (_autoCommit)
            Commit();
    }

    /// <inheritdoc />
    public void Remove(string id)
    {
        var term = new Term(IdFieldName, id);
        // Deleting an id that is not in the index changes nothing and does not throw.
        _writer.DeleteDocuments(term);

        if (_autoCommit)
            Commit();
    }

    /// <inheritdoc />
    public SearchResult<TDocument> Search(SearchQuery query)
    {
        var stopwatch = Stopwatch.StartNew();

        var searcher = GetSearcher();
        try
        {
            // An empty index returns the shared Empty result, whose SearchTime is zero rather than
            // the elapsed time.
            if (searcher.IndexReader.NumDocs == 0)
                return SearchResult<TDocument>.Empty;

            var bounded = QueryLimits.BoundText(query.Text);
            // BoundText returns the same string when the text is short enough, so the record is
            // copied only when the text was really cut.
            if (!ReferenceEquals(bounded, query.Text))
                query = query with { Text = bounded };

            var luceneQuery = BuildQuery(query);
            // Lucene ranks Skip + MaxResults hits and the first Skip are then dropped; for
            // example, Skip 20 and MaxResults 10 fetch 30 and return ranks 21 to 30.
            var fetchLimit = query.Skip + query.MaxResults;
            var topDocs = searcher.Search(luceneQuery, fetchLimit);

            // No hits: retry with per-word relaxed terms so one-word typos still
            // find matches.
            if (topDocs.TotalHits == 0 && CanRelax(query))
                topDocs = searcher.Search(BuildQuery(query, relaxTerms: true), fetchLimit);

            stopwatch.Stop();

            var hits = new List<SearchHit<TDocument>>();

            foreach (var scoreDoc in topDocs.ScoreDocs.Skip(query.Skip).Take(query.MaxResults))
            {
                // This filter runs after paging, so a page can hold fewer than MaxResults hits,
                // and TotalHits still counts the hits that were dropped here.
                if (query.MinScore > 0 && scoreDoc.Score < query.MinScore)
                    continue;

                // Only "_id" is stored, so it is the one field that can be read back from the hit.
                var luceneDoc = searcher.Doc(scoreDoc.Doc);
                var id = luceneDoc.Get(IdFieldName);

                if (id != null)
                {
                    var document = _documentResolver(id);
                    if (document != null)
                        hits.Add(new SearchHit<TDocument>(document, scoreDoc.Score));
                }
            }

            return new SearchResult<TDocument>(hits, topDocs.TotalHits, stopwatch.Elapsed);
        }
        finally
        {
            searcher.IndexReader.DecRef();
        }
    }

    /// <inheritdoc />
    public TDocument? GetById(string id)
    {
        var searcher = GetSearcher();
        try
        {
            var term = new Term(IdFieldName, id);
            var query = new TermQuery(term);
            var topDocs = searcher.Search(query, 1);

            // A matching term only confirms that the id is in the searcher's view; the document
            // itself comes from the resolver.
            return topDocs.TotalHits > 0 ? _documentResolver(id) : default;
        }
        finally
        {
            searcher.IndexReader.DecRef();
        }
    }

    /// <inheritdoc />
    public void Commit()
    {
        _writer.Commit();
        // The searcher is reopened after every commit, so later reads see the committed writes.
        RefreshSearcher();
    }

    /// <inheritdoc />
    public int Count
    {
        get
        {
            var reader = GetSearcher().IndexReader;
            try
            {
                // NumDocs leaves out deleted documents, so removed ids are not counted.
                return reader.NumDocs;
            }
            finally
            {
                reader.DecRef();
            }
        }
    }

    private Lucene.Net.Documents.Document CreateLuceneDocument(TDocument document)
    {
        var luceneDoc = new Lucene.Net.Documents.Document
        {
            new StringField(IdFieldName, document.Id, Field.Store.YES)
        };

        foreach (var mapping in _fieldMappings)
        {
            switch (mapping.FieldType)
            {
                case FieldType.Text:
                    var textValue = mapping.GetValue(document);
                    if (textValue != null)
                        luceneDoc.Add(new TextField(mapping.FieldName, textValue, Field.Store.NO));
                    break;

                case FieldType.Keyword:
                    var keywordValue = mapping.GetValue(document);
                    if (keywordValue != null)
                        luceneDoc.Add(new StringField(mapping.FieldName, keywordValue, Field.Store.NO));
                    break;

                case FieldType.MultiValue:
                    // Each value becomes its own untokenized term under the same field name, so a
                    // filter matches if any one value equals it.
                    foreach (var val in mapping.GetValues(document))
                        luceneDoc.Add(new StringField(mapping.FieldName, val, Field.Store.NO));
                    break;
            }
        }

        return luceneDoc;
    }

    /// <summary>
    /// Relaxing only helps when there are at least two words, because with one word the strict and
    /// relaxed queries both need that word to match.
    /// </summary>
    private static bool CanRelax(SearchQuery query) =>
        query.FuzzyMatch
        && !string.IsNullOrWhiteSpace(query.Text)
        && query.Text.Split(' ', StringSplitOptions.RemoveEmptyEntries).Length > 1;

    internal Query BuildQuery(SearchQuery query, bool relaxTerms = false)
    {
        var boolQuery = new BooleanQuery();
        var hasClause = false;

        // Only Text mappings carry boosts here; fields named in query.Fields that have no Text
        // mapping get the default boost of 1.
        var fieldBoosts = _fieldMappings
            .Where(m => m.FieldType == FieldType.Text)
            .ToDictionary(m => m.FieldName, m => m.Boost);

        // Text search
        if (!string.IsNullOrWhiteSpace(query.Text))
        {
            // If the query names no fields, every Text mapping is searched.
            var fields = query.Fields?.ToArray()
                ?? _fieldMappings.Where(m => m.FieldType == FieldType.Text).Select(m => m.FieldName).ToArray();

            if (fields.Length > 0)
            {
                var searchFields = fields.Distinct(StringComparer.Ordinal).ToDictionary(
                    f => f,
                    f => fieldBoosts.GetValueOrDefault(f, 1.0f),
                    StringComparer.Ordinal);

                var parser = searchFields.Count > 0
                    ? new MultiFieldQueryParser(Version, fields, _analyzer, searchFields)
                    : new MultiFieldQueryParser(Version, fields, _analyzer);

                if (query.FuzzyMatch)
                {
                    // Fuzzy mode builds its own per-word query (fuzzy or exact, plus prefix),
                    // so no classic-syntax parse can throw and user input is never
                    // interpreted as Lucene operators.
                    var searchWords = query.Text!.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    var wordsQuery = new BooleanQuery();
                    // Only the first few words get fuzzy expansion, bounding the number
                    // of expanded terms; a relaxed query with many words gets none.
                    var relaxCount = searchWords.Length > QueryLimits.MaxFuzzyTerms && relaxTerms
                        ? 0
                        : QueryLimits.MaxFuzzyTerms;

                    for (var wordIndex = 0; wordIndex < searchWords.Length; wordIndex++)
                    {
                        // Fuzzy, term and prefix queries do not go through the analyzer, so
                        // lowercasing is the only normalisation each word gets.
                        var word = searchWords[wordIndex].ToLowerInvariant();
                        var termQuery = new BooleanQuery();

                        foreach (var field in fields)
                        {
                            var fieldBoost = fieldBoosts.GetValueOrDefault(field, 1.0f);

                            // With 8 words, a strict query makes words 1 to 6 fuzzy and words 7
                            // and 8 exact, while a relaxed query makes all 8 exact; with 4 words,
                            // all 4 are fuzzy either way.
                            if (wordIndex < relaxCount)
                            {
                                // Fuzzy match with adaptive max edits: longer words
                                // tolerate more typos, while short words stay strict
                                // to avoid noise.
                                var minSimilarity = word.Length >= 7 ? 2 : 1;
                                // The prefix length keeps the first letters fixed, at most 3 and
                                // always fewer than the whole word: "cat" fixes 2 letters and
                                // "keyboard" fixes 3; a 7-letter word allows 2 edits.
                                var fuzzyQuery = new FuzzyQuery(new Term(field, word),
                                    minSimilarity,
                                    prefixLength: Math.Min(3, word.Length - 1))
                                {
                                    Boost = fieldBoost
                                };
                                termQuery.Add(fuzzyQuery, Occur.SHOULD);
                            }
                            else
                            {
                                // Exact term match
                                var exactQuery = new TermQuery(new Term(field, word))
                                {
                                    Boost = fieldBoost
                                };
                                termQuery.Add(exactQuery, Occur.SHOULD);
                            }

                            // Always add prefix query as fallback
                            var prefixQuery = new PrefixQuery(new Term(field, word))
                            {
                                Boost = fieldBoost
                            };
                            termQuery.Add(prefixQuery, Occur.SHOULD);
                        }

                        // Strict: every word must match (AND). Relaxed: any word
                        // suffices (OR), so a one-word typo still matches the rest.
                        wordsQuery.Add(termQuery, relaxTerms ? Occur.SHOULD : Occur.MUST);
                    }

                    // The word group is required, so it is ANDed with any filters added below.
                    boolQuery.Add(wordsQuery, Occur.MUST);
                }
                else
                {
                    try
                    {
                        var textQuery = parser.Parse(query.Text!);
                        boolQuery.Add(textQuery, Occur.MUST);
                    }
                    catch (ParseException)
                    {
                        // Fall back to escaped query on parse error
                        var escaped = QueryParserBase.Escape(query.Text!.ToLowerInvariant());
                        // Escaping turns operator characters into literals, so the second parse
                        // reads the input as plain words.
                        var fallbackQuery = parser.Parse(escaped);
                        boolQuery.Add(fallbackQuery, Occur.MUST);
                    }
                }

                hasClause = true;
            }
        }

        // Filters (keyword exact matches)
        if (query.Filters != null)
        {
            foreach (var (fieldName, value) in query.Filters)
            {
                // Filter values are not analyzed, so they must match the indexed term exactly,
                // including case.
                var filterQuery = new TermQuery(new Term(fieldName, value));
                boolQuery.Add(filterQuery, Occur.MUST);
                hasClause = true;
            }
        }

        // With no usable text and no filters, every document matches; SearchQuery.MatchAll relies
        // on this.
        if (!hasClause)
            return new MatchAllDocsQuery();

        return boolQuery;
    }

    private IndexSearcher GetSearcher()
    {
        lock (_searcherLock)
        {
            // The first read opens the searcher lazily, so an index that is never searched never
            // opens a reader.
            if (_searcher == null)
                RefreshSearcherInternal();
            // The caller holds its own reference on the reader and gives it back with DecRef, so
            // a commit that reopens the searcher mid-search does not close the reader under it.
            _searcher!.IndexReader.IncRef();
            return _searcher;
        }
    }

    private void RefreshSearcher()
    {
        lock (_searcherLock)
        {
            RefreshSearcherInternal();
        }
    }

    private void RefreshSearcherInternal()
    {
        // The index's own reference on the previous reader is released before reopening; a search
        // still using it keeps it open until that search gives its reference back.
        _reader?.Dispose();
        // A reader opened from the writer also sees changes that have not been committed yet;
        // applyAllDeletes makes replaced and removed ids disappear from results.
        _reader = DirectoryReader.Open(_writer, applyAllDeletes: true);
        _searcher = new IndexSearcher(_reader);
    }

    /// <inheritdoc />
    public void Dispose()
    {
        // A second Dispose does nothing; the reader is closed before the writer, and the directory
        // last, since both are built on it.
        if (_disposed) return;

        _reader?.Dispose();
        _writer.Dispose();
        _directory.Dispose();
        _disposed = true;
    }
}
