using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Mimebex.Excel.Core.Snapshots;

namespace Mimebex.Excel.Lambdas.Core;

/// <summary>
/// In-process <see cref="ILambdaProvider"/> backed by an immutable collection of
/// <see cref="LambdaItem"/>s. Share instances freely — discovery is read-only.
/// </summary>
/// <remarks>
/// Construct with a factory when the item list is expensive or side-effecting to build; the
/// factory is invoked at most once, on first access (thread-safe).
/// </remarks>
public sealed class InMemoryLambdaProvider : ILambdaProvider
{
    private readonly Lazy<IReadOnlyList<LambdaItem>> _items;

    /// <summary>Initializes a new instance of the <see cref="InMemoryLambdaProvider"/> class.</summary>
    public InMemoryLambdaProvider(Func<IReadOnlyList<LambdaItem>> items)
    {
        ArgumentNullException.ThrowIfNull(items);
        // Lazy's default thread-safe mode runs the factory once even under concurrent first
        // access; if it throws, that exception is cached and rethrown on every later access.
        _items = new Lazy<IReadOnlyList<LambdaItem>>(items);
    }

    /// <summary>Initializes a new instance of the <see cref="InMemoryLambdaProvider"/> class.</summary>
    public InMemoryLambdaProvider(IReadOnlyList<LambdaItem> items) : this(() => items)
    {
        // The chained constructor runs first and only checks the wrapping lambda, which is never
        // null, so a null list is rejected here instead.
        ArgumentNullException.ThrowIfNull(items);
    }

    /// <summary>Gets the configured definitions.</summary>
    public IReadOnlyList<LambdaItem> Items => _items.Value;

    /// <inheritdoc />
    public Task<IReadOnlyList<LambdaListing>> ListAsync(
        string? text = null,
        CancellationToken cancellationToken = default)
        => Task.FromResult(LambdaItem.List(Items, text));

    /// <inheritdoc />
    public Task<LambdaDetail?> GetAsync(string idOrSlug, CancellationToken cancellationToken = default)
        => Task.FromResult(LambdaItem.Find(Items, idOrSlug)?.Detail);

    /// <inheritdoc />
    public Task<ExcelStateSnapshot?> GetSnapshotAsync(
        string idOrSlug,
        CancellationToken cancellationToken = default)
        => Task.FromResult(LambdaItem.Find(Items, idOrSlug)?.Snapshot);
}
