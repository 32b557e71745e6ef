/*
 * Immutable record holding one function's documentation entry: its identity, category,
 * description, tags, syntax, parameters, optional snippet and theory, references, and the raw
 * source text it came from.
 */
namespace Mimebex.PO.Web.Module.Functions.Contracts.V1;

using System.Collections.Generic;

public sealed record FunctionDocDto
{
    public required string Id { get; init; }

    public required string Name { get; init; }

    public required string Category { get; init; }

    public required string Description { get; init; }

    public IReadOnlyList<string> Tags { get; init; } = [];

    public string Syntax { get; init; } = string.Empty;

    public IReadOnlyList<FunctionDocParameterDto> Parameters { get; init; } = [];

    public string? Snippet { get; init; }

    public string? Theory { get; init; }

    public IReadOnlyList<string> References { get; init; } = [];

    /// <summary>
    /// Defaults to "Markdown" unless an initializer names another source kind.
    /// </summary>
    public string Source { get; init; } = "Markdown";

    public string SourceContent { get; init; } = "";
}
