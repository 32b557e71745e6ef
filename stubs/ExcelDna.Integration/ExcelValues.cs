// Stand-in for Excel-DNA's worksheet value types (ExcelError, ExcelMissing, ExcelEmpty,
// ExcelReference), which no registry here serves. Excel cannot run here, so a reference can only
// hold its position; reading its contents goes through XlCall, which fails without Excel.
namespace ExcelDna.Integration;

/// <summary>Excel's worksheet error values, numbered with Excel's own error codes.</summary>
public enum ExcelError
{
    ExcelErrorNull = 0,
    ExcelErrorDiv0 = 7,
    ExcelErrorValue = 15,
    ExcelErrorNum = 36,
    ExcelErrorNA = 42,
}

/// <summary>An argument that was omitted in the call.</summary>
public sealed class ExcelMissing
{
    public static readonly ExcelMissing Value = new();

    private ExcelMissing()
    {
    }
}

/// <summary>A blank cell.</summary>
public sealed class ExcelEmpty
{
    public static readonly ExcelEmpty Value = new();

    private ExcelEmpty()
    {
    }
}

/// <summary>A rectangular block of cells on one sheet (row and column indices are zero-based).</summary>
public sealed class ExcelReference
{
    internal ExcelReference(int rowFirst, int rowLast, int columnFirst, int columnLast)
    {
        RowFirst = rowFirst;
        RowLast = rowLast;
        ColumnFirst = columnFirst;
        ColumnLast = columnLast;
    }

    public int RowFirst { get; }

    public int RowLast { get; }

    public int ColumnFirst { get; }

    public int ColumnLast { get; }

    /// <summary>The cells' current contents, read from Excel (xlCoerce).</summary>
    public object GetValue() => XlCall.Excel(XlCall.xlCoerce, this);
}
