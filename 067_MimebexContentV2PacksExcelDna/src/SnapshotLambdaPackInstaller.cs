namespace Mimebex.Content.V2.Packs.ExcelDna;

using Microsoft.Extensions.Logging;
using Mimebex.Content.V2.ExcelDna;
using Mimebex.Excel.Core;
using Mimebex.Excel.Core.Snapshots;
using Mimebex.Excel.Lambdas.Core;

// ---------------------------------------------------------------------------
//  SnapshotLambdaPackInstaller — the snapshot-based ILambdaPackInstaller.
//
//  Fetch the lambda's snapshot and land it via the composed-content sink,
//  scope AddInWorkbook. Refusal → Refused; any landed name → Done; else
//  Failed.
//
//  ListLambdaNamesAsync: the snapshot's defined names that are lambdas and
//  carry a name.
// ---------------------------------------------------------------------------

public sealed class SnapshotLambdaPackInstaller : ILambdaPackInstaller
{
    private readonly ILambdaProvider _lambdas;
    private readonly IComposedContentInserter _delivery;
    private readonly ILogger<SnapshotLambdaPackInstaller> _logger;

    public SnapshotLambdaPackInstaller(
        ILambdaProvider lambdas,
        IComposedContentInserter delivery,
        ILogger<SnapshotLambdaPackInstaller> logger)
    {
        ArgumentNullException.ThrowIfNull(lambdas);
        ArgumentNullException.ThrowIfNull(delivery);
        _lambdas = lambdas;
        _delivery = delivery;
        _logger = logger;
    }

    public async Task<LambdaInstallResult> InstallByIdAsync(
        string id,
        CancellationToken cancellationToken = default)
    {
        // A blank id fails without calling the provider.
        if (string.IsNullOrWhiteSpace(id))
        {
            return LambdaInstallResult.Failed;
        }

        var detail = await _lambdas.GetAsync(id, cancellationToken).ConfigureAwait(false);
        // As with blueprints, a non-null snapshot implies the detail was found, so detail! below
        // holds.
        var snapshot = detail is null
            ? null
            : await _lambdas.GetSnapshotAsync(id, cancellationToken).ConfigureAwait(false);
        if (snapshot is null)
        {
            _logger.LogError("No V2 snapshot for lambda '{Id}'", id);
            return LambdaInstallResult.Failed;
        }

        var inserted = await _delivery.InsertSnapshotAsync(
            snapshot,
            detail!.Listing.Id,
            scope: ComposedContentScope.AddInWorkbook,
            cancellationToken).ConfigureAwait(false);

        // A refusal takes precedence over any names the sink reports.
        if (inserted.Refusal.Length > 0)
        {
            return LambdaInstallResult.Refused(inserted.Refusal);
        }

        // Success is judged only by landed names. A result with no names is Failed, whatever the
        // sink's Succeeded says.
        return inserted.Names.Count == 0
            ? LambdaInstallResult.Failed
            : LambdaInstallResult.Done;
    }

    /// <summary>
    /// The lambda's names: the snapshot's defined names that are lambdas
    /// and have a non-blank name. Empty for a blank or unknown id.
    /// </summary>
    public async Task<IReadOnlyList<NamedRange>> ListLambdaNamesAsync(
        string id,
        CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(id))
        {
            return Array.Empty<NamedRange>();
        }

        // Unlike the install path, there is no GetAsync lookup here. An id with a snapshot but no
        // listing still yields names.
        var snapshot = await _lambdas.GetSnapshotAsync(id, cancellationToken).ConfigureAwait(false);
        return snapshot is null
            ? Array.Empty<NamedRange>()
            : snapshot.Names
                .Where(n => n.IsLambda && !string.IsNullOrWhiteSpace(n.Name))
                .ToList();
    }
}
