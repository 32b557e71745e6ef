namespace Mimebex.Excel.Core;

/// <summary>
/// Writes to the active worksheet cell: a value, a formula, or a block of values anchored there.
/// </summary>
public interface ICellWriter
{
    /// <summary>Writes <paramref name="value"/> into the active cell.</summary>
    void InsertValue(string value);

    /// <summary>Writes <paramref name="formula"/> into the active cell; optionally opens Excel's function arguments dialog.</summary>
    void InsertFormula(string formula, bool openArgumentsDialog = false);

    /// <summary>Writes the 2D <paramref name="values"/> into the range that starts at the active cell.</summary>
    void InsertRange(object[,] values);
}
