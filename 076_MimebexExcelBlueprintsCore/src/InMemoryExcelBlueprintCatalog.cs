/*
 * Answers catalog queries over blueprints held by a repository; each method fetches the full set
 * afresh and filters or projects it in memory. Search stacks optional case-insensitive filters and
 * turns the matches into summaries, while the other two methods list distinct categories or tags
 * in sorted order.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Mimebex.Excel.Blueprints.Core
{
    public sealed class InMemoryExcelBlueprintCatalog : IExcelBlueprintCatalog
    {
        private readonly IExcelBlueprintRepository _repository;

        public InMemoryExcelBlueprintCatalog(IExcelBlueprintRepository repository)
        {
            _repository = repository;
        }

        public async Task<BlueprintSearchResult> SearchAsync(BlueprintSearchQuery query, CancellationToken cancellationToken = default)
        {
            // The whole set is loaded on every call; nothing is cached between calls.
            var all = await _repository.GetAllAsync(cancellationToken).ConfigureAwait(false);

            // With no criteria, every blueprint is returned, and the total equals the number of
            // summaries returned.
            if (query.IsEmpty)
            {
                var summaries = all.Select(BlueprintSummary.FromExcelBlueprint).ToList();
                return new BlueprintSearchResult(summaries, summaries.Count);
            }

            // Each Where below narrows the sequence lazily, so every criterion given must hold;
            // nothing runs until ToList.
            IEnumerable<Canonical.ExcelBlueprint> filtered = all;

            if (!string.IsNullOrWhiteSpace(query.Text))
            {
                var text = query.Text!;
                // Matches a substring of the name, the description or any single tag, so "cash"
                // matches the tag "CashFlow"; a null description never matches.
                filtered = filtered.Where(b =>
                    b.Metadata.Name.Contains(text, System.StringComparison.OrdinalIgnoreCase) ||
                    (b.Metadata.Description?.Contains(text, System.StringComparison.OrdinalIgnoreCase) ?? false) ||
                    b.Metadata.Tags.Any(t => t.Contains(text, System.StringComparison.OrdinalIgnoreCase)));
            }

            if (!string.IsNullOrWhiteSpace(query.Category))
            {
                filtered = filtered.Where(b =>
                    b.Metadata.Category.Equals(query.Category, System.StringComparison.OrdinalIgnoreCase));
            }

            // Every requested tag must be present, so a query for tags "a" and "b" excludes a
            // blueprint tagged only "a".
            if (query.Tags is { Count: > 0 })
            {
                filtered = filtered.Where(b =>
                    query.Tags.All(t => b.Metadata.Tags.Contains(t, System.StringComparer.OrdinalIgnoreCase)));
            }

            if (query.RequiredFunctions is { Count: > 0 })
            {
                filtered = filtered.Where(b =>
                    query.RequiredFunctions.All(f =>
                        b.Metadata.RequiredFunctions.Contains(f, System.StringComparer.OrdinalIgnoreCase)));
            }

            var results = filtered.Select(BlueprintSummary.FromExcelBlueprint).ToList();
            return new BlueprintSearchResult(results, results.Count);
        }

        public async Task<IReadOnlyList<string>> GetCategoriesAsync(CancellationToken cancellationToken = default)
        {
            var all = await _repository.GetAllAsync(cancellationToken).ConfigureAwait(false);
            // Case-insensitive Distinct keeps the first spelling it meets, so "Finance" and
            // "finance" give one entry.
            return all
                .Select(b => b.Metadata.Category)
                .Distinct(System.StringComparer.OrdinalIgnoreCase)
                .OrderBy(c => c)
                .ToList();
        }

        public async Task<IReadOnlyList<string>> GetTagsAsync(CancellationToken cancellationToken = default)
        {
            var all = await _repository.GetAllAsync(cancellationToken).ConfigureAwait(false);
            return all
                .SelectMany(b => b.Metadata.Tags)
                .Distinct(System.StringComparer.OrdinalIgnoreCase)
                .OrderBy(t => t)
                .ToList();
        }
    }
}
