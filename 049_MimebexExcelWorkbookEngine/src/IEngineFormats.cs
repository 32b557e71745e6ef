namespace Mimebex.Excel.WorkbookEngine;

/// <summary>Cell formatting — fonts, fills, borders and sizes — as against the values and formulas another capability owns.</summary>
public interface IEngineFormats
{
    /// <summary>Reads a range's format, anchor-cell semantics: the first cell's format alone.</summary>
    EngineFormat GetFormat(string sheet, string address);
    /// <summary>Sets a range's format — only the fields <paramref name="format"/> populates change.</summary>
    void SetFormat(string sheet, string address, EngineFormat format);
    /// <summary>Clears a range's background fill.</summary>
    void ClearFill(string sheet, string address);

    /// <summary>Reads one border edge of a range.</summary>
    EngineBorder GetBorder(string sheet, string address, EngineBorderSide side);

    /// <summary>Writes one border edge of a range.</summary>
    void SetBorder(string sheet, string address, EngineBorderSide side, EngineBorder border);

    /// <summary>Writes the same setting to every outer and inside edge of a range.</summary>
    void SetCellBorders(string sheet, string address, EngineBorder border);

    /// <summary>Reads a column/range's width in points — anchor-cell, the first cell's width — <see langword="null"/> when no width is readable at all.</summary>
    double? GetColumnWidth(string sheet, string address);
    /// <summary>Writes a column/range's width in points — the range's whole-column extent is what is resized, not the range's own cells.</summary>
    void SetColumnWidth(string sheet, string address, double points);
    /// <summary>Reads a row/range's height in points — anchor-cell, mirroring <see cref="GetColumnWidth"/> — <see langword="null"/> when no height is readable at all.</summary>
    double? GetRowHeight(string sheet, string address);
    /// <summary>Writes a row/range's height in points — the range's whole-row extent is what is resized, not the range's own cells.</summary>
    void SetRowHeight(string sheet, string address, double points);
    /// <summary>Sizes every column across a range's own extent to fit its content.</summary>
    void AutofitColumns(string sheet, string address);
    /// <summary>Sizes every row across a range's own extent to fit its content.</summary>
    void AutofitRows(string sheet, string address);
    /// <summary>Sets a range's column width as a character count.</summary>
    void SetColumnCharacterWidth(string sheet, string address, double characters);
}
