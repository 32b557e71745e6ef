/*
 * Pairs one blueprint's prose with its Excel state snapshot and a content hash, all required at
 * initialization.
 */
using Mimebex.Excel.Core.Snapshots.Wire;

namespace Mimebex.PO.Web.Module.Blueprints.Contracts.V2;

public sealed record GetBlueprintSnapshotResponse
{
    public required BlueprintSnapshotProseDto Prose { get; init; }
    public required ExcelStateSnapshotDto Excel { get; init; }
    public required string ContentHash { get; init; }
}
