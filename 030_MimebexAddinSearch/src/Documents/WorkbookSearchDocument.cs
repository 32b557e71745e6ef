using System.Collections.Generic;
using Mimebex.Search.Abstractions;

namespace Mimebex.AddinSearch.Documents;

/// <summary>
/// Adapter that exposes a <see cref="WorkbookRecord"/> as an
/// <see cref="ISearchDocument"/> for the shared search index.
/// </summary>
internal sealed class WorkbookSearchDocument : ISearchDocument
{
    /// <summary>
    /// These fields are what WorkbookSearchIndex reads. The index treats null tags or a null
    /// category as empty.
    /// </summary>
    private readonly WorkbookRecord _workbook;

    public WorkbookSearchDocument(WorkbookRecord workbook)
    {
        _workbook = workbook;
    }

    public string Id => _workbook.Id;

    public string Title => _workbook.Title;

    public string Description => _workbook.Description;

    public string Category => _workbook.Category;

    public IReadOnlyList<string> Tags => _workbook.Tags;
}
