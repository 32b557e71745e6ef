/*
 * Serves blueprint snapshots and their canonical projections from a source that is not read until
 * first needed. `Items` triggers the load. The projected list is built from `Items` on the first
 * `GetAllAsync` or `GetByIdAsync` call. `Find` searches the raw snapshots, while `GetByIdAsync`
 * searches the projections and also matches on `Cid`.
 */
using System.Linq;
using Mimebex.Excel.Blueprints.Core;
using Mimebex.Excel.Blueprints.Core.Canonical;
using Mimebex.PO.Web.Module.Blueprints.Contracts.V2;

namespace Mimebex.Content.V2.Packs;

/// <summary>
/// Serves Blueprints from a V2 snapshot pack. The pack is loaded once and its canonical projections are cached.
/// </summary>
public sealed class PackExcelBlueprintRepository : IExcelBlueprintRepository
{
    private readonly Lazy<IReadOnlyList<GetBlueprintSnapshotResponse>> _items;
    /// <summary>
    /// Built from `_items.Value`, so both views share one load of the source.
    /// </summary>
    private readonly Lazy<IReadOnlyList<ExcelBlueprint>> _projected;

    private PackExcelBlueprintRepository(Func<IReadOnlyList<GetBlueprintSnapshotResponse>> items)
    {
        ArgumentNullException.ThrowIfNull(items);
        _items = new Lazy<IReadOnlyList<GetBlueprintSnapshotResponse>>(items);
        // If `Items` was never read, the first projection request triggers the load here.
        _projected = new Lazy<IReadOnlyList<ExcelBlueprint>>(() =>
            _items.Value.Select(BlueprintPackProjection.Full).ToList());
    }

    public static PackExcelBlueprintRepository Over(BlueprintPackReader pack)
    {
        ArgumentNullException.ThrowIfNull(pack);
        // `Load` is deferred into the lambda, so constructing the repository reads nothing.
        return new PackExcelBlueprintRepository(() => pack.Load().Blueprints);
    }

    /// <summary>
    /// Serves already parsed snapshots (in tests, or your own source).
    /// </summary>
    public static PackExcelBlueprintRepository Over(Func<IReadOnlyList<GetBlueprintSnapshotResponse>> items) => new(items);

    public IReadOnlyList<GetBlueprintSnapshotResponse> Items => _items.Value;

    public GetBlueprintSnapshotResponse? Find(string idOrSlug)
    {
        if (string.IsNullOrWhiteSpace(idOrSlug))
        {
            return null;
        }

        // The first snapshot whose `Id` or `Slug` matches wins, using ordinal case-insensitive
        // comparison. For example, "ABC" matches an `Id` of "abc".
        return Items.FirstOrDefault(i =>
            i.Prose.Id.Equals(idOrSlug, StringComparison.OrdinalIgnoreCase) ||
            i.Prose.Slug.Equals(idOrSlug, StringComparison.OrdinalIgnoreCase));
    }

    public Task<IReadOnlyList<ExcelBlueprint>> GetAllAsync(CancellationToken cancellationToken = default)
    {
        // The task is already completed, and the token is not consulted. Every call returns the
        // same cached list instance.
        return Task.FromResult(_projected.Value);
    }

    public Task<ExcelBlueprint?> GetByIdAsync(string id, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(id))
        {
            return Task.FromResult<ExcelBlueprint?>(null);
        }

        // Each projection is tested on `Id`, then `Cid`, then `Slug`, and the first projection
        // where any of them matches is returned.
        return Task.FromResult(_projected.Value.FirstOrDefault(b =>
            b.Id.Equals(id, StringComparison.OrdinalIgnoreCase) ||
            b.Metadata.Cid.Equals(id, StringComparison.OrdinalIgnoreCase) ||
            b.Metadata.Slug.Equals(id, StringComparison.OrdinalIgnoreCase)));
    }
}
