/*
 * Disposable search contract; one overload also takes a ContentType.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Mimebex.AddinSearch;

public interface IAddinSearchService : IDisposable
{
    Task<AddinSearchResult> SearchAsync(AddinSearchQuery query, CancellationToken ct = default);
    Task<AddinSearchResult> SearchAsync(ContentType type, AddinSearchQuery query, CancellationToken ct = default);
    /// <summary>
    /// Default body returns a completed task, so implementers need not override it.
    /// </summary>
    Task WarmUpAsync(CancellationToken ct = default) => Task.CompletedTask;
}
