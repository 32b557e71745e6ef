/*
 * Immutable response record wrapping a single Function, which must be set on construction.
 */
namespace Mimebex.PO.Web.Module.Functions.Contracts.V1;

public sealed record GetFunctionResponse
{
    public required Function Function { get; init; }

}
