using Mimebex.Excel.Core;

namespace Mimebex.Excel.Operations;

/// <summary>Result of the Note action on <c>shape(manage)</c>.</summary>
public record ManageNoteResult : IReportsError
{
    /// <summary>True when the note was written.</summary>
    public bool Success { get; init; }

    /// <summary>
    /// Human-readable summary on success (e.g.
    /// <c>Note set for shape 'card-a'.</c>); null on failure.
    /// </summary>
    public string? Message { get; init; }

    /// <summary>Surface-level error summary, or null on success.</summary>
    public string? Error { get; init; }

    /// <summary>
    /// The note text that was written; null on failure. Surfaced so the
    /// caller (e.g. an agent) can confirm what was applied without a
    /// re-read.
    /// </summary>
    public string? NoteText { get; init; }
}
