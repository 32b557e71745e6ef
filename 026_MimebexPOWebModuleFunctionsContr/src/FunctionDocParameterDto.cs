/*
 * Immutable record documenting one function parameter, including units, type, optionality and a
 * default value held as text.
 */
namespace Mimebex.PO.Web.Module.Functions.Contracts.V1;

public sealed record FunctionDocParameterDto
{
    public required string Name { get; init; }

    public string Description { get; init; } = string.Empty;

    public string? Units { get; init; }

    public string? Type { get; init; }

    public bool IsOptional { get; init; }

    public string? DefaultValue { get; init; }
}
