/*
 * Immutable response that bundles a list of documentation entries with a hash, a creation time
 * kept as a string, and category and tag lists.
 */
namespace Mimebex.PO.Web.Module.Functions.Contracts.V1;

using System.Collections.Generic;

public sealed record FunctionDocPackageResponse
{
    public required string Hash { get; init; }
    public required string CreatedAt { get; init; }

    public required IReadOnlyList<FunctionDocDto> FunctionDocs { get; init; }

    public required IReadOnlyList<string> Categories { get; init; }

    public required IReadOnlyList<string> Tags { get; init; }
}
