' Stand-in for Microsoft.Office.Interop.Excel (Excel's COM object model): Range and the cell
' formatting objects it hands out, with only the members the project calls.
Imports System.Runtime.CompilerServices
Imports System.Runtime.InteropServices

Namespace Microsoft.Office.Interop.Excel

    <ComImport, Guid("2d0c8b71-6a5e-4e0f-9d3b-0a1e5c7f2201")>
    Public Interface Range
        Inherits IEnumerable
        ReadOnly Property Application As Application
        ''' <summary>A cell or block inside this range, by row and column (or by one index).</summary>
        <Dynamic> Default Property Item(RowIndex As Object, <[Optional]> ColumnIndex As Object) As Object
        ReadOnly Property Address(<[Optional]> RowAbsolute As Object, <[Optional]> ColumnAbsolute As Object,
                                  Optional ReferenceStyle As XlReferenceStyle = XlReferenceStyle.xlA1,
                                  Optional External As Object = Nothing, Optional RelativeTo As Object = Nothing) As String
        ReadOnly Property Cells As Range
        ReadOnly Property Rows As Range
        ReadOnly Property Columns As Range
        ReadOnly Property Areas As Areas
        ReadOnly Property Count As Integer
        ReadOnly Property Row As Integer
        <Dynamic> ReadOnly Property HasFormula As Object
        ReadOnly Property Column As Integer
        ReadOnly Property Offset(<[Optional]> RowOffset As Object, <[Optional]> ColumnOffset As Object) As Range
        ReadOnly Property Resize(<[Optional]> RowSize As Object, <[Optional]> ColumnSize As Object) As Range
        <Dynamic> Property Value(<[Optional]> RangeValueDataType As Object) As Object
        Property Value2 As Object
        <Dynamic> ReadOnly Property Text As Object
        <Dynamic> Property Formula As Object
        <Dynamic> Property FormulaR1C1 As Object
        <Dynamic> Property FormulaArray As Object
        <Dynamic> Property NumberFormat As Object
        <Dynamic> Property NumberFormatLocal As Object
        <Dynamic> Property HorizontalAlignment As Object
        <Dynamic> Property VerticalAlignment As Object
        <Dynamic> Property WrapText As Object
        <Dynamic> Property Hidden As Object
        <Dynamic> Property ColumnWidth As Object
        <Dynamic> Property RowHeight As Object
        <Dynamic> ReadOnly Property Left As Object
        <Dynamic> ReadOnly Property Top As Object
        <Dynamic> ReadOnly Property Width As Object
        <Dynamic> ReadOnly Property Height As Object
        ReadOnly Property Font As Font
        ReadOnly Property Interior As Interior
        ReadOnly Property Borders As Borders
        ReadOnly Property Comment As Comment
        ReadOnly Property FormatConditions As FormatConditions
        ReadOnly Property Validation As Validation
        Function [Select]() As <Dynamic> Object
        Function Calculate() As <Dynamic> Object
        Function Dirty() As <Dynamic> Object
        Function AutoFit() As <Dynamic> Object
        Function Clear() As <Dynamic> Object
        Function ClearContents() As <Dynamic> Object
        Function ClearFormats() As <Dynamic> Object
        Function Delete(<[Optional]> Shift As Object) As <Dynamic> Object
        Function Insert(<[Optional]> Shift As Object, <[Optional]> CopyOrigin As Object) As <Dynamic> Object
        Function AutoFill(Destination As Range, Optional Type As XlAutoFillType = XlAutoFillType.xlFillDefault) As <Dynamic> Object
        Function AddComment(<[Optional]> Text As Object) As Comment
        Function CopyPicture(Optional Appearance As XlPictureAppearance = XlPictureAppearance.xlScreen,
                             Optional Format As XlCopyPictureFormat = XlCopyPictureFormat.xlPicture) As <Dynamic> Object
    End Interface

    <ComImport, Guid("2d0c8b71-6a5e-4e0f-9d3b-0a1e5c7f2202")>
    Public Interface Areas
        Inherits IEnumerable
        ReadOnly Property Count As Integer
        Default ReadOnly Property Item(Index As Integer) As Range
    End Interface

    <ComImport, Guid("2d0c8b71-6a5e-4e0f-9d3b-0a1e5c7f2203")>
    Public Interface Font
        <Dynamic> Property Name As Object
        <Dynamic> Property Size As Object
        <Dynamic> Property Bold As Object
        <Dynamic> Property Italic As Object
        <Dynamic> Property Underline As Object
        <Dynamic> Property Strikethrough As Object
        <Dynamic> Property Color As Object
        <Dynamic> Property ColorIndex As Object
    End Interface

    <ComImport, Guid("2d0c8b71-6a5e-4e0f-9d3b-0a1e5c7f2204")>
    Public Interface Interior
        <Dynamic> Property Color As Object
        <Dynamic> Property ColorIndex As Object
    End Interface

    <ComImport, Guid("2d0c8b71-6a5e-4e0f-9d3b-0a1e5c7f2205")>
    Public Interface Borders
        Inherits IEnumerable
        Default ReadOnly Property Item(Index As XlBordersIndex) As Border
        <Dynamic> Property LineStyle As Object
        <Dynamic> Property Weight As Object
        <Dynamic> Property Color As Object
    End Interface

    <ComImport, Guid("2d0c8b71-6a5e-4e0f-9d3b-0a1e5c7f2206")>
    Public Interface Border
        <Dynamic> Property LineStyle As Object
        <Dynamic> Property Weight As Object
        <Dynamic> Property Color As Object
    End Interface

End Namespace
