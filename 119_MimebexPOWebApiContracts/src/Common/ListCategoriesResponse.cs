/*
 * Response body listing category names, empty when none are set.
 */
namespace Mimebex.PO.Web.Api.Contracts.Common;

public sealed record ListCategoriesResponse
{
    public IReadOnlyList<string> Categories { get; init; } = Array.Empty<string>();
}
