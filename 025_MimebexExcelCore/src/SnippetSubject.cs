using System;
using System.Collections.Generic;

namespace Mimebex.Excel.Core;

/// <summary>
/// Format-neutral documentation for a lambda: its parameters and worked examples.
/// </summary>
public sealed record SnippetSubject
{
    /// <summary>
    /// Defaults are empty rather than null, but init can still set null. Consumers therefore guard
    /// Parameters and Examples with ??.
    /// </summary>
    public string Name { get; init; } = "";

    public string Description { get; init; } = "";

    /// <summary>
    /// Order is significant: worked-example values and the B-column references follow this
    /// declaration order.
    /// </summary>
    public IReadOnlyList<SnippetParameter> Parameters { get; init; } = Array.Empty<SnippetParameter>();

    public IReadOnlyList<SnippetExample> Examples { get; init; } = Array.Empty<SnippetExample>();
}

/// <summary>A single parameter of the documented lambda.</summary>
public sealed record SnippetParameter(string Name, string? Description = null, string? Unit = null);

/// <summary>One worked example: an invocation and, optionally, its captured result.</summary>
public sealed record SnippetExample(string Invocation, string? ExpectedResult = null);
