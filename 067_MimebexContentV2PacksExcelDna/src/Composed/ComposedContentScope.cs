namespace Mimebex.Content.V2.ExcelDna;

/// <summary>What of a composed snapshot lands in the open workbook.</summary>
public enum ComposedContentScope
{
    /// <summary>Everything: the snapshot's sheets (cells, charts, formats) and its defined names.</summary>
    WholeWorkbook,

    /// <summary>Only the snapshot's defined names, added into the open workbook; no sheet is created.</summary>
    AddInWorkbook,
}
