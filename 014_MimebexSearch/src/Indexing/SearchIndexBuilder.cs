using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Standard;
using Lucene.Net.Store;
using Mimebex.Search.Abstractions;
using Mimebex.Search.Models;

namespace Mimebex.Search.Indexing;

/// <summary>
/// Fluent builder that configures how a document type should be indexed.
/// Defines which fields are indexable, how they should be treated (Text, Keyword, MultiValue),
/// and which Lucene index/analysis options are applied.
/// </summary>
/// <example>
/// <code>
/// var index = (LuceneSearchIndex&lt;Person&gt;)builder
///     .WithTextField("Name", x => x.Name, boost: 2f)
///     .WithKeywordField("Email", x => x.Email)
///     .WithMultiValueField("Skills", x => x.Skills)
///     .InMemory()
///     .WithDocumentResolver(id => _personCache.GetById(id))
///     .Build();
/// </code>
/// </example>
public sealed class SearchIndexBuilder<TDocument> where TDocument : ISearchDocument
{
    /// <summary>
    /// Mappings keep the order of the With...Field calls. Field names are not checked, so adding
    /// the same name twice gives two mappings.
    /// </summary>
    private readonly List<FieldMapping<TDocument>> _fieldMappings = new();

    private Analyzer? _analyzer;
    private Func<Lucene.Net.Store.Directory>? _directoryFactory;
    private Func<string, TDocument>? _documentResolver;
    /// <summary>
    /// Without a WithAutoCommit call, every index update is committed immediately.
    /// </summary>
    private bool _autoCommit = true;

    /// <summary>
    /// Adds a full-text field that is tokenized and analyzed.
    /// Use for names, descriptions, titles, or any human-readable content
    /// where partial/fuzzy matching matters.
    /// </summary>
    /// <param name="fieldName">The Lucene field name used in queries.</param>
    /// <param name="accessor">Lambda to extract the string value from the document.</param>
    /// <param name="boost">Relevance weight (higher = matches ranked higher). Default is 1.0.</param>
    public SearchIndexBuilder<TDocument> WithTextField(
        string fieldName,
        Func<TDocument, string?> accessor,
        float boost = 1.0f)
    {
        _fieldMappings.Add(new FieldMapping<TDocument>
        {
            FieldName = fieldName,
            FieldType = FieldType.Text,
            ValueAccessor = accessor,
            Boost = boost
        });
        return this;
    }

    /// <summary>
    /// Adds a keyword field that is indexed as-is, without tokenization.
    /// Use for exact-match fields like email, tag, status, or category.
    /// </summary>
    /// <param name="fieldName">The Lucene field name.</param>
    /// <param name="accessor">Lambda to extract the string value from the document.</param>
    public SearchIndexBuilder<TDocument> WithKeywordField(
        string fieldName,
        Func<TDocument, string?> accessor)
    {
        _fieldMappings.Add(new FieldMapping<TDocument>
        {
            FieldName = fieldName,
            FieldType = FieldType.Keyword,
            ValueAccessor = accessor
        });
        return this;
    }

    /// <summary>
    /// Adds a multi-value field. Each value is indexed as a separate Lucene field instance.
    /// Use for tags, skills, roles, or any one-to-many relationship.
    /// </summary>
    /// <param name="fieldName">The Lucene field name.</param>
    /// <param name="accessor">Lambda to extract the collection of string values from the document.</param>
    public SearchIndexBuilder<TDocument> WithMultiValueField(
        string fieldName,
        Func<TDocument, IEnumerable<string>?> accessor)
    {
        _fieldMappings.Add(new FieldMapping<TDocument>
        {
            FieldName = fieldName,
            FieldType = FieldType.MultiValue,
            MultiValueAccessor = accessor
        });
        return this;
    }

    /// <summary>
    /// Sets the Lucene analyzer to use for tokenizing text fields.
    /// Defaults to <see cref="StandardAnalyzer"/> (Lucene.NET 4.8) if not specified.
    /// </summary>
    public SearchIndexBuilder<TDocument> WithAnalyzer(Analyzer analyzer)
    {
        _analyzer = analyzer;
        return this;
    }

    /// <summary>
    /// Configures the index to be file-backed at the specified local disk path.
    /// </summary>
    public SearchIndexBuilder<TDocument> WithDirectory(string path)
    {
        // The path is only captured here, and the directory opens when Build runs. Every storage
        // method replaces the previous factory, so the last storage call wins.
        _directoryFactory = () => FSDirectory.Open(path);
        return this;
    }

    /// <summary>
    /// Configures the index to be held entirely in memory (volatile).
    /// Ideal for testing or ephemeral client-side index caching.
    /// </summary>
    public SearchIndexBuilder<TDocument> InMemory()
    {
        _directoryFactory = () => new RAMDirectory();
        return this;
    }

    /// <summary>
    /// Automatically routes to a local disk directory if a valid path is provided,
    /// or defaults safely to an in-memory index.
    /// </summary>
    public SearchIndexBuilder<TDocument> InFolderOrMemory(string? path)
    {
        // An empty string is treated like null, so both give an in-memory index.
        if (!string.IsNullOrEmpty(path))
        {
            return WithDirectory(path);
        }
        return InMemory();
    }

    /// <summary>
    /// Configures a delegate used to retrieve the original document from
    /// its ID on search resolution. Required for all searching operations.
    /// </summary>
    public SearchIndexBuilder<TDocument> WithDocumentResolver(Func<string, TDocument> resolver)
    {
        _documentResolver = resolver;
        return this;
    }

    /// <summary>
    /// Configures whether index updates are committed immediately or buffered.
    /// Default is true. Disable for high-throughput bulk indexing, then call
    /// <see cref="ISearchIndex{TDocument}.Commit"/> manually.
    /// </summary>
    public SearchIndexBuilder<TDocument> WithAutoCommit(bool autoCommit)
    {
        _autoCommit = autoCommit;
        return this;
    }

    /// <summary>
    /// Builds and opens the <see cref="ISearchIndex{TDocument}"/> using the Lucene.NET engine.
    /// </summary>
    /// <exception cref="InvalidOperationException">
    /// Thrown if a document resolver has not been configured.
    /// </exception>
    public ISearchIndex<TDocument> Build()
    {
        // The factory runs on each Build, so each built index gets its own directory instance. If
        // no storage method was called, the index lives in memory.
        var directory = _directoryFactory?.Invoke() ?? new RAMDirectory();
        // The default analyzer is created per Build and is pinned to the 4.8 version constant.
        var analyzer = _analyzer ?? new StandardAnalyzer(Lucene.Net.Util.LuceneVersion.LUCENE_48);

        // Search results are rebuilt from stored IDs through this resolver, so Build refuses to
        // continue without one.
        if (_documentResolver == null)
        {
            throw new InvalidOperationException(
                "A document resolver must be configured using WithDocumentResolver(). " +
                "This function reconstructs documents from their stored ID when returning search results.");
        }

        return new LuceneSearchIndex<TDocument>(directory, analyzer, _fieldMappings, _documentResolver, _autoCommit);
    }

    /// <summary>
    /// This returns the live list rather than a snapshot, so mappings added later are visible
    /// through it.
    /// </summary>
    internal IReadOnlyList<FieldMapping<TDocument>> FieldMappings => _fieldMappings;
}
