/*
 * Response body listing tag names, empty when none are set.
 */
namespace Mimebex.PO.Web.Api.Contracts.Common;

public sealed record ListTagsResponse
{
    public IReadOnlyList<string> Tags { get; init; } = Array.Empty<string>();
}
