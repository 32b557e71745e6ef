using System.Diagnostics.CodeAnalysis;

namespace Mimebex.Excel.WorkbookEngine;

/// <summary>A cell's data-validation rule, in machine-readable form.</summary>
public sealed record EngineValidation
{
    /// <summary>The data-validation kind — whole number, decimal, list…</summary>
    public required EngineValidationType Type { get; init; }

    /// <summary>The comparison operator, when the kind uses one; otherwise <see langword="null"/>.</summary>
    public EngineComparison? Comparison { get; init; }

    /// <summary>The validation formula in English — the lower bound, or the list literal/range.</summary>
    public required string Formula { get; init; }

    /// <summary>The second bound, used with between/not-between comparisons; otherwise <see langword="null"/>.</summary>
    public string? Formula2 { get; init; }

    /// <summary>Whether blank values are accepted.</summary>
    public bool AllowBlank { get; init; } = true;

    /// <summary>The title shown on the input prompt, when there is one.</summary>
    public string? InputTitle { get; init; }

    /// <summary>The message shown on the input prompt, when there is one.</summary>
    public string? InputMessage { get; init; }

    /// <summary>The title of the alert shown for invalid input, when given.</summary>
    public string? ErrorTitle { get; init; }

    /// <summary>The message of the alert shown for invalid input, when given.</summary>
    public string? ErrorMessage { get; init; }
}
