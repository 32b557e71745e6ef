namespace Mimebex.Excel.FunctionDocs.Core;

/// <summary>
/// In-memory implementation of <see cref="IFunctionDocCatalog"/>.
/// </summary>
/// <remarks>
/// <para>
/// This implementation provides an in-memory catalog of function documentation.
/// It is suitable for development, testing, and scenarios where the number of functions
/// is manageable (e.g., a few hundred functions).
/// </para>
/// <para>
/// For production scenarios with large function libraries, consider using a database-backed
/// implementation or a persistent cache.
/// </para>
/// </remarks>
public sealed class InMemoryFunctionDocCatalog : IFunctionDocCatalog
{
    private readonly IFunctionDocRepository _repository;

    /// <summary>
    /// Initializes a new instance of the <see cref="InMemoryFunctionDocCatalog"/> class.
    /// </summary>
    /// <param name="repository">The repository for accessing function documentation.</param>
    public InMemoryFunctionDocCatalog(IFunctionDocRepository repository)
    {
        _repository = repository;
    }

    /// <inheritdoc />
    public async Task<FunctionDocSearchResult> SearchAsync(FunctionDocSearchQuery query, CancellationToken cancellationToken = default)
    {
        var allDocs = await _repository.GetAllAsync(cancellationToken).ConfigureAwait(false);

        // An empty query skips all filters and returns every doc in repository order.
        if (query.IsEmpty)
        {
            // Return all functions
            var allSummaries = allDocs.Select(FunctionDocSummary.FromFunctionDoc).ToList();
            return new FunctionDocSearchResult(allSummaries, allSummaries.Count);
        }

        // The filters combine as AND. Each Where is deferred until the ToList below, so the query
        // is read at that point.
        IEnumerable<FunctionDoc> filteredDocs = allDocs;

        // Filter by text (function name, ID, or description)
        if (!string.IsNullOrWhiteSpace(query.Text))
        {
            var searchText = query.Text;
            // A doc matches if its name, id or description contains the text, ignoring case. A
            // null name counts as no match. The text is not trimmed, so " day" needs the leading
            // space.
            filteredDocs = filteredDocs.Where(d =>
                d.Metadata.Name?.Contains(searchText, StringComparison.OrdinalIgnoreCase) == true ||
                d.Id.Contains(searchText, StringComparison.OrdinalIgnoreCase) ||
                d.Description.Contains(searchText, StringComparison.OrdinalIgnoreCase));
        }

        // Filter by category
        if (!string.IsNullOrWhiteSpace(query.Category))
        {
            filteredDocs = filteredDocs.Where(d =>
                d.Metadata.Category.Equals(query.Category, StringComparison.OrdinalIgnoreCase));
        }

        // Filter by tags (all tags must match)
        if (query.Tags is { Count: > 0 })
        {
            // Every requested tag must be on the doc. Extra tags on the doc do not exclude it.
            filteredDocs = filteredDocs.Where(d =>
                query.Tags.All(t => d.Metadata.Tags.Contains(t, StringComparer.OrdinalIgnoreCase)));
        }

        var summaries = filteredDocs.Select(FunctionDocSummary.FromFunctionDoc).ToList();
        // TotalCount always equals the list length; no paging is applied.
        return new FunctionDocSearchResult(summaries, summaries.Count);
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<string>> GetCategoriesAsync(CancellationToken cancellationToken = default)
    {
        var allDocs = await _repository.GetAllAsync(cancellationToken).ConfigureAwait(false);
        // Distinct keeps the first spelling seen for names that differ only by case. OrderBy uses
        // the default culture-sensitive string comparer.
        return allDocs
            .Select(d => d.Metadata.Category)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(c => c)
            .ToList();
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<string>> GetTagsAsync(CancellationToken cancellationToken = default)
    {
        var allDocs = await _repository.GetAllAsync(cancellationToken).ConfigureAwait(false);
        // Same de-duplication and ordering rules as categories, applied to tags from all docs.
        return allDocs
            .SelectMany(d => d.Metadata.Tags)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(t => t)
            .ToList();
    }
}
