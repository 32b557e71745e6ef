namespace Mimebex.Excel.WorkbookEngine;

/// <summary>Searching a workbook.</summary>
public interface IEngineSearch
{
    /// <summary>Matches <paramref name="query"/> against cells — on <paramref name="sheet"/>, or every sheet when it is <see langword="null"/> — in values, formulas or both, as <paramref name="searchIn"/> decides, returning at most <paramref name="maxResults"/> hits.</summary>
    IReadOnlyList<EngineSearchHit> Search(string query, string? sheet, EngineSearchIn searchIn, int maxResults);
}
