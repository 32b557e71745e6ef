namespace Mimebex.Excel.WorkbookEngine;

/// <summary>Cell notes — Excel's plain, single-author comments.</summary>
public interface IEngineNotes
{
    /// <summary>Reads every cell note on a sheet — empty when it has none.</summary>
    IReadOnlyList<EngineNote> GetNotes(string sheet);
    /// <summary>Sets a cell's note, replacing any existing one.</summary>
    void SetNote(string sheet, string cell, string content);
    /// <summary>Clears a cell's note.</summary>
    void DeleteNote(string sheet, string cell);
}
