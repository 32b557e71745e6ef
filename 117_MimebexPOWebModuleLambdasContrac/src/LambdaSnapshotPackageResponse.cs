/*
 * Bundles several lambda snapshot responses under one package hash and creation time, with
 * optional category and tag lists.
 */
namespace Mimebex.PO.Web.Module.Lambdas.Contracts.V2;

public sealed record LambdaSnapshotPackageResponse
{
    public required string Hash { get; init; }
    public required string CreatedAt { get; init; }
    public required IReadOnlyList<GetLambdaSnapshotResponse> Lambdas { get; init; }
    /// <summary>
    /// Categories and Tags default to empty lists when not set, so they are never null unless
    /// assigned null.
    /// </summary>
    public IReadOnlyList<string> Categories { get; init; } = [];
    public IReadOnlyList<string> Tags { get; init; } = [];
}
