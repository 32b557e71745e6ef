namespace Mimebex.Excel.WorkbookEngine;

/// <summary>Values, formulas, number formats and spills — the heart the other capabilities hang off.</summary>
public interface IEngineCells
{
    /// <summary>Reads a range's computed values — errors included — in machine-natural types: <see cref="string"/>, <see cref="double"/>, <see cref="bool"/>, <see cref="DateTime"/>, or <see langword="null"/> for blank.</summary>
    object?[,] GetValues(string sheet, string address);
    /// <summary>Reads a range's formulas — empty where there is none — in English, A1 notation, with the leading <c>=</c>.</summary>
    string[,] GetFormulas(string sheet, string address);
    /// <summary>Reads a range's number formats, in the invariant format vocabulary.</summary>
    string[,] GetNumberFormats(string sheet, string address);
    /// <summary>Reads a range's number formats in the host's local form, as distinct from the invariant vocabulary <see cref="GetNumberFormats"/> speaks.</summary>
    string[,] GetNumberFormatsLocal(string sheet, string address);
    /// <summary>Whether the cells in a range hold dates.</summary>
    bool[,] GetDates(string sheet, string address);

    /// <summary>Writes values to a range — the range's shape is the array's.</summary>
    void SetValues(string sheet, string address, object?[,] values);
    /// <summary>Writes an array formula over a range.</summary>
    void SetArrayFormula(string sheet, string address, string formula);
    /// <summary>Writes a number format to a range, in the invariant format vocabulary.</summary>
    void SetNumberFormat(string sheet, string address, string format);
    /// <summary>Writes a number format to a range in the host's local form, as distinct from the invariant vocabulary <see cref="SetNumberFormat"/> speaks.</summary>
    void SetNumberFormatLocal(string sheet, string address, string format);
    /// <summary>Clears a range — its <paramref name="target"/> says what.</summary>
    void Clear(string sheet, string address, ClearTarget target);
    /// <summary>The array formulas in or over a range, each with its anchor cell, spilled area and formula — empty where there are none.</summary>
    IReadOnlyList<EngineSpill> GetSpills(string sheet, string address);
    /// <summary>Reads a range's displayed text — formatted as it appears on screen.</summary>
    string[,] GetText(string sheet, string address);
    /// <summary>Copies a source range's formulas down the rows of <paramref name="fill"/>, relative references adjusting to each filled row. <paramref name="source"/> and <paramref name="fill"/> are A1 ranges, <paramref name="fill"/> spanning any number of rows beneath <paramref name="source"/> that <paramref name="source"/> also names columns of.</summary>
    void FillFormula(string sheet, string source, string fill);

    /// <summary>The number-format id a cell holds, when this engine can read it — <see langword="null"/> where it can't, so a caller falls back to <see cref="GetNumberFormats"/> instead.</summary>
    int? GetFormatId(string sheet, string address) => null;

    /// <summary>Writes a number-format id to a cell, when this engine can write it — <c>false</c> where it can't.</summary>
    bool TrySetFormatId(string sheet, string address, int formatId) => false;
}
