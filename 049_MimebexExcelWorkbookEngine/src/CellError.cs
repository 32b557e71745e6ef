namespace Mimebex.Excel.WorkbookEngine;

/// <summary>An error a cell holds in place of a value — <c>#DIV/0!</c>, <c>#N/A</c> and the rest — told apart from text that merely reads like one.</summary>
public sealed class CellError
{
    private CellError(string text, int code)
    {
        Text = text;
        Code = code;
    }

    /// <summary>The error as Excel shows it, e.g. <c>#DIV/0!</c>.</summary>
    public string Text { get; }

    /// <summary>Excel's <c>XlCVError</c> number, e.g. 2007 for <c>#DIV/0!</c>.</summary>
    public int Code { get; }

    public static readonly CellError Null = new("#NULL!", 2000);
    public static readonly CellError Div0 = new("#DIV/0!", 2007);
    public static readonly CellError Value = new("#VALUE!", 2015);
    public static readonly CellError Ref = new("#REF!", 2023);
    public static readonly CellError Name = new("#NAME?", 2029);
    public static readonly CellError Num = new("#NUM!", 2036);
    public static readonly CellError NA = new("#N/A", 2042);
    public static readonly CellError GettingData = new("#GETTING_DATA", 2043);
    public static readonly CellError Spill = new("#SPILL!", 2045);
    public static readonly CellError Connect = new("#CONNECT!", 2046);
    public static readonly CellError Blocked = new("#BLOCKED!", 2047);
    public static readonly CellError Unknown = new("#UNKNOWN!", 2048);
    public static readonly CellError Field = new("#FIELD!", 2049);
    public static readonly CellError Calc = new("#CALC!", 2050);

    private static readonly CellError[] All = [Null, Div0, Value, Ref, Name, Num, NA, GettingData, Spill, Connect, Blocked, Unknown, Field, Calc];

    /// <summary>The error a COM cell value stands for — Excel hands an error cell over as the int <c>0x800A0000 + XlCVError</c> — or <see langword="null"/> when the int is no error code.</summary>
    public static CellError? FromComCode(int code)
        => Array.Find(All, e => unchecked((int)0x800A0000) + e.Code == code);

    /// <summary>The error a cell's text names, letter case ignored, or <see langword="null"/> when it names none.</summary>
    public static CellError? FromText(string text)
        => Array.Find(All, e => string.Equals(e.Text, text, StringComparison.OrdinalIgnoreCase));

    public override string ToString() => Text;
}
