/*
 * Exposes lambda snapshots and their `ExcelLambdaPack` projections over a source supplied as a
 * function. Reading `Items` invokes that function once. The projected list is built from `Items`
 * the first time `GetAllAsync` or `GetByIdAsync` needs it. `Find` looks up raw snapshots by prose
 * id or slug, and `GetByIdAsync` looks up projections by id, `Cid` or slug.
 */
using System.Linq;
using Mimebex.Excel.Lambdas.Core;
using Mimebex.Excel.Lambdas.Core.Canonical;
using Mimebex.PO.Web.Module.Lambdas.Contracts.V2;

namespace Mimebex.Content.V2.Packs;

/// <summary>
/// Serves Lambdas from a V2 snapshot pack. One <see cref="LambdaPackReader"/> load, cached projections.
/// </summary>
public sealed class PackLambdaRepository : ILambdaRepository
{
    private readonly Lazy<IReadOnlyList<GetLambdaSnapshotResponse>> _items;
    /// <summary>
    /// Depends on `_items`, so requesting projections first still loads the source only once.
    /// </summary>
    private readonly Lazy<IReadOnlyList<ExcelLambdaPack>> _projected;

    private PackLambdaRepository(Func<IReadOnlyList<GetLambdaSnapshotResponse>> items)
    {
        ArgumentNullException.ThrowIfNull(items);
        _items = new Lazy<IReadOnlyList<GetLambdaSnapshotResponse>>(items);
        _projected = new Lazy<IReadOnlyList<ExcelLambdaPack>>(() =>
            _items.Value.Select(LambdaPackProjection.ToPack).ToList());
    }

    public static PackLambdaRepository Over(LambdaPackReader pack)
    {
        ArgumentNullException.ThrowIfNull(pack);
        // `pack.Load()` runs on first access to `Items` or the projections, not during this call.
        return new PackLambdaRepository(() => pack.Load().Lambdas);
    }

    /// <summary>
    /// Pre-parsed or in-memory API snapshots.
    /// </summary>
    public static PackLambdaRepository Over(Func<IReadOnlyList<GetLambdaSnapshotResponse>> items) => new(items);

    public IReadOnlyList<GetLambdaSnapshotResponse> Items => _items.Value;

    public GetLambdaSnapshotResponse? Find(string idOrSlug)
    {
        if (string.IsNullOrWhiteSpace(idOrSlug))
        {
            return null;
        }

        // Blank or whitespace input was already rejected above. Matching ignores case ordinally,
        // and the earliest matching snapshot is returned.
        return Items.FirstOrDefault(i =>
            i.Prose.Id.Equals(idOrSlug, StringComparison.OrdinalIgnoreCase) ||
            i.Prose.Slug.Equals(idOrSlug, StringComparison.OrdinalIgnoreCase));
    }

    public Task<IReadOnlyList<ExcelLambdaPack>> GetAllAsync(CancellationToken cancellationToken = default)
    {
        // Returns a completed task holding the shared cached list. The token plays no part.
        return Task.FromResult(_projected.Value);
    }

    public Task<ExcelLambdaPack?> GetByIdAsync(string id, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(id))
        {
            return Task.FromResult<ExcelLambdaPack?>(null);
        }

        // A projection matches if any of `Id`, `Cid` or `Slug` equals `id` ignoring case, and the
        // earliest match in list order is returned.
        return Task.FromResult(_projected.Value.FirstOrDefault(l =>
            l.Id.Equals(id, StringComparison.OrdinalIgnoreCase) ||
            l.Metadata.Cid.Equals(id, StringComparison.OrdinalIgnoreCase) ||
            l.Metadata.Slug.Equals(id, StringComparison.OrdinalIgnoreCase)));
    }
}
