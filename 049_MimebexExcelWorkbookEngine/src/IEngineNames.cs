namespace Mimebex.Excel.WorkbookEngine;

/// <summary>Defined names — a formula, constant or reference given a name — at workbook or sheet scope.</summary>
public interface IEngineNames
{
    /// <summary>Reads every name the workbook defines — its workbook scope and every sheet's own.</summary>
    IReadOnlyList<EngineName> GetNames();
    /// <summary>Reads a single name — <paramref name="sheet"/> is <see langword="null"/> for a workbook-scope name; its own sheet's name otherwise.</summary>
    EngineName? GetName(string name, string? sheet = null);
    /// <summary>Adds a name — a formula or reference, <paramref name="sheet"/> <see langword="null"/> for workbook scope.</summary>
    void AddName(string name, string formula, string? sheet, string? comment);
    /// <summary>Updates a name's formula, comment and visibility — a <see langword="null"/> for any of those leaves it alone.</summary>
    void SetName(string name, string? sheet, string? formula, string? comment, bool? visible = null);
    /// <summary>Deletes a name — <paramref name="sheet"/> <see langword="null"/> for workbook scope.</summary>
    void DeleteName(string name, string? sheet = null);
}
