namespace Mimebex.Excel.WorkbookEngine;

/// <summary>One of a sheet's ListObjects — Excel's structured tables.</summary>
public sealed record EngineTable
{
    /// <summary>Builds a table.</summary>
    public EngineTable(string Name, string Sheet, string Address, bool HasHeaders, bool ShowTotals, string Style, IReadOnlyList<string> Columns)
    {
        // The parameters carry the property names, so each assignment needs "this."; without it
        // the parameter is assigned to itself and the property stays null.
        this.Name = Name;
        this.Sheet = Sheet;
        this.Address = Address;
        this.HasHeaders = HasHeaders;
        this.ShowTotals = ShowTotals;
        this.Style = Style;
        this.Columns = Columns;
    }

    /// <summary>The table's name — its identity, unique across the workbook.</summary>
    public string Name { get; init; }

    /// <summary>The sheet the table lives on.</summary>
    public string Sheet { get; init; }

    /// <summary>The table's range, in A1 form — headers, data and total row included.</summary>
    public string Address { get; init; }

    /// <summary>Whether the top row of the range is headers, which don't count as data.</summary>
    public bool HasHeaders { get; init; }

    /// <summary>Whether the range ends with a total row.</summary>
    public bool ShowTotals { get; init; }

    /// <summary>The table's style name, such as <c>TableStyleMedium2</c>.</summary>
    public string Style { get; init; }

    /// <summary>The column names, left to right.</summary>
    public IReadOnlyList<string> Columns { get; init; }

    /// <summary>Splits the table into its parts.</summary>
    public void Deconstruct(out string Name, out string Sheet, out string Address, out bool HasHeaders, out bool ShowTotals, out string Style, out IReadOnlyList<string> Columns)
    {
        // The out parameters follow the constructor's order, so "var (name, sheet, address, …) =
        // table" reads back the same positions the constructor took.
        Name = this.Name;
        Sheet = this.Sheet;
        Address = this.Address;
        HasHeaders = this.HasHeaders;
        ShowTotals = this.ShowTotals;
        Style = this.Style;
        Columns = this.Columns;
    }
}
