/*
 * Immutable record holding a function's name plus an optional summary and category.
 */
namespace Mimebex.PO.Web.Module.Functions.Contracts.V1;

public sealed record FunctionSummary
{
    public required string Name { get; init; }
    public string? Summary { get; init; }
    public string? Category { get; init; }
}
