using Mimebex.Excel.Core;

namespace Mimebex.XllExpress.Hosting;

/// <summary>Turns Excel's new selection into the <see cref="SelectionChanged"/> message task panes listen for.</summary>
internal static class SelectionMessage
{
    /// <summary>The selection's relative A1 address ("B2", "B2:C4") and the value of its top-left cell.</summary>
    public static SelectionChanged From(Microsoft.Office.Interop.Excel.Range target)
    {
        object? value = target.Value2;
        // A block of cells gives a 1-based array; its first element is the top-left cell.
        if (value is object[,] cells)
            value = cells.GetValue(cells.GetLowerBound(0), cells.GetLowerBound(1));
        return new SelectionChanged(target.Address[false, false], value);
    }
}
