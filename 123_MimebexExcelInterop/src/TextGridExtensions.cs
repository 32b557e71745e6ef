using System;

namespace Mimebex.Excel.Interop;

internal static class TextGridExtensions
{
    /// <summary>Fills the first <paramref name="columns"/> cells of a row of a text grid.</summary>
    public static void SetRow(this string[,] text, int row, int columns, Func<int, string> cell)
    {
        // Cells past columns keep their values; a row or column count beyond the grid throws
        // IndexOutOfRangeException.
        for (int column = 0; column < columns; column++)
        {
            text[row, column] = cell(column);
        }
    }
}
