namespace Mimebex.Excel.WorkbookEngine;

/// <summary>Conditional formatting on a sheet's ranges.</summary>
public interface IEngineConditionalFormats
{
    /// <summary>Reads a sheet's conditional-format ranges and their rules.</summary>
    IReadOnlyList<EngineConditionalFormat> GetConditionalFormats(string sheet);

    /// <summary>Adds a conditional-format rule to a range.</summary>
    void AddConditionalFormat(string sheet, string address, EngineConditionalFormatRule rule);

    /// <summary>Clears every conditional-format rule from a sheet.</summary>
    void ClearConditionalFormats(string sheet);
}
