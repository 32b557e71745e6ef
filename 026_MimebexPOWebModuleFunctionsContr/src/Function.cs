/*
 * Immutable record describing one function by name, with optional summary, category and return
 * type, and whether the return is an array.
 */
namespace Mimebex.PO.Web.Module.Functions.Contracts.V1;

using System.Collections.Generic;

public sealed record Function
{
    public required string Name { get; init; }

    public string? Summary { get; init; }

    public string? Category { get; init; }

    public string? Returns { get; init; }

    public bool ReturnsArray { get; init; }

    /// <summary>
    /// Defaults to an empty list when no parameters are given.
    /// </summary>
    public IReadOnlyList<FunctionParameter> Parameters { get; init; } = [];
}
