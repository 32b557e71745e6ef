/*
 * Immutable response carrying a hash, an entry count and a last-modified time string.
 */
namespace Mimebex.PO.Web.Module.Functions.Contracts.V1;

public sealed record FunctionDocPackageVersionResponse
{
    public required string Hash { get; init; }

    public required int Count { get; init; }

    public required string LastModified { get; init; }
}
