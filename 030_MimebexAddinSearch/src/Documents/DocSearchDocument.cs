using Mimebex.Search.Abstractions;

namespace Mimebex.AddinSearch.Documents;

/// <summary>
/// Adapter that exposes a <see cref="DocRecord"/>'s catalog metadata as an
/// <see cref="ISearchDocument"/> for the shared search index. The full record
/// is available via <see cref="Doc"/>.
/// </summary>
internal sealed class DocSearchDocument : ISearchDocument
{
    /// <summary>
    /// Each property reads the record on every access.
    /// </summary>
    private readonly DocRecord _doc;

    public DocSearchDocument(DocRecord doc)
    {
        _doc = doc;
    }

    public string Id => _doc.Slug;

    public string Title => _doc.Title;

    /// <summary>
    /// A null description becomes an empty string, so the index never sees null here.
    /// </summary>
    public string Description => _doc.Description ?? string.Empty;

    public string Category => _doc.Category;

    /// <summary>Theory vs help.</summary>
    public string DocType => _doc.IsTheory ? "theory" : "help";

    /// <summary>The underlying record.</summary>
    public DocRecord Doc => _doc;
}
