using System.Collections.Generic;
using Mimebex.Search.Abstractions;

namespace Mimebex.AddinSearch.Documents;

/// <summary>
/// Adapter that exposes a <see cref="TemplateRecord"/> as an
/// <see cref="ISearchDocument"/> for the shared search index.
/// </summary>
internal sealed class TemplateSearchDocument : ISearchDocument
{
    private readonly TemplateRecord _template;

    public TemplateSearchDocument(TemplateRecord template)
    {
        _template = template;
    }

    public string Id => _template.Id;

    /// <summary>
    /// Exposes Title rather than Name, like the doc and workbook adapters.
    /// </summary>
    public string Title => _template.Title;

    public string Description => _template.Description;

    public string Category => _template.Category;

    public IReadOnlyList<string> Tags => _template.Tags;

    /// <summary>
    /// The functions the template uses, passed straight through from the record.
    /// </summary>
    public IReadOnlyList<string> Functions => _template.Functions;
}
