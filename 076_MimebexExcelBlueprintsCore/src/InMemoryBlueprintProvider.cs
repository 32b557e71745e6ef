using Mimebex.Excel.Core.Snapshots;

namespace Mimebex.Excel.Blueprints.Core;

/// <summary>
/// An <see cref="IBlueprintProvider"/> over a fixed in-memory registry — what a test, or an embedding that builds its
/// blueprints in code, hands the blueprint tools.
/// </summary>
public sealed class InMemoryBlueprintProvider : IBlueprintProvider
{
    /// <summary>
    /// Lazy runs the builder once, at the first read; anything registered after that read is not
    /// seen.
    /// </summary>
    private readonly Lazy<IReadOnlyList<BlueprintItem>> _items;

    /// <summary>
    /// A provider over the registry <paramref name="items"/> builds. The registry is read on the first call to
    /// <see cref="Items"/> or the provider's catalogue, so anything registered before that first read is reflected.
    /// </summary>
    public InMemoryBlueprintProvider(Func<IReadOnlyList<BlueprintItem>> items)
    {
        // Checked here so a null builder fails at construction rather than at the first read.
        ArgumentNullException.ThrowIfNull(items);
        // Default Lazy mode runs the builder once under concurrent first reads, and if it throws,
        // the exception is cached and rethrown on every later read.
        _items = new(items);
    }

    /// <summary>A provider over a fixed registry.</summary>
    public InMemoryBlueprintProvider(IReadOnlyList<BlueprintItem> items) : this(() => items)
    {
        // The chained constructor only sees a non-null lambda, so this is the check that rejects a
        // null list.
        ArgumentNullException.ThrowIfNull(items);
    }

    /// <summary>Every workbook the provider knows.</summary>
    public IReadOnlyList<BlueprintItem> Items => _items.Value;

    /// <inheritdoc />
    public Task<IReadOnlyList<BlueprintListing>> ListAsync(string? text = null, CancellationToken cancellationToken = default) =>
        Task.FromResult(BlueprintItem.List(Items, text));

    /// <inheritdoc />
    public Task<BlueprintDetail?> GetAsync(string idOrSlug, CancellationToken cancellationToken = default) =>
        Task.FromResult(BlueprintItem.Find(Items, idOrSlug)?.Detail);

    /// <inheritdoc />
    public Task<ExcelStateSnapshot?> GetSnapshotAsync(string idOrSlug, CancellationToken cancellationToken = default) =>
        Task.FromResult(BlueprintItem.Find(Items, idOrSlug)?.Snapshot);
}
