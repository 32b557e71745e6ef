/*
 * Immutable request with a required NoteAction and cell, plus optional Text and workbook strings.
 */
using System;

namespace Mimebex.Excel.Operations;

public record ManageNoteRequest
{
    public required NoteAction Action { get; init; }
    public required string Cell { get; init; }
    public string? Text { get; init; }
    public string? Workbook { get; init; }
}
