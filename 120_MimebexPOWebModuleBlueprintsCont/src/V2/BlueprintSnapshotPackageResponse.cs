/*
 * Immutable package of blueprint snapshots whose Hash, CreatedAt and Blueprints must all be set at
 * construction.
 */
namespace Mimebex.PO.Web.Module.Blueprints.Contracts.V2;

public sealed record BlueprintSnapshotPackageResponse
{
    public required string Hash { get; init; }
    public required string CreatedAt { get; init; }
    public required IReadOnlyList<GetBlueprintSnapshotResponse> Blueprints { get; init; }
    /// <summary>
    /// Categories and Tags default to empty lists rather than null when omitted.
    /// </summary>
    public IReadOnlyList<string> Categories { get; init; } = [];
    public IReadOnlyList<string> Tags { get; init; } = [];
}
