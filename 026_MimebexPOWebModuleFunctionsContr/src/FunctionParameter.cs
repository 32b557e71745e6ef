/*
 * Immutable record describing one function parameter; only Name must be set when it is created.
 */
namespace Mimebex.PO.Web.Module.Functions.Contracts.V1;

public sealed record FunctionParameter
{
    public required string Name { get; init; }
    public string? Description { get; init; }
    public string? Type { get; init; }
    public string? Unit { get; init; }
    /// <summary>
    /// Defaults to false unless set explicitly.
    /// </summary>
    public bool IsOptional { get; init; } = false;
    public string? DefaultValue { get; init; }
}
