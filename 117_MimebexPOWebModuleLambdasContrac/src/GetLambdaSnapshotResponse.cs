/*
 * Pairs a lambda's prose description with its Excel state snapshot and a content hash in one
 * immutable response record.
 */
using Mimebex.Excel.Core.Snapshots.Wire;

namespace Mimebex.PO.Web.Module.Lambdas.Contracts.V2;

public sealed record GetLambdaSnapshotResponse
{
    public required LambdaSnapshotProseDto Prose { get; init; }
    public required ExcelStateSnapshotDto Excel { get; init; }
    public required string ContentHash { get; init; }
}
