' Stand-in for Microsoft.Office.Interop.Excel (Excel's COM object model): workbooks, sheets and
' defined names, with only the members the project calls.
Imports System.Runtime.CompilerServices
Imports System.Runtime.InteropServices

Namespace Microsoft.Office.Interop.Excel

    <ComImport, Guid("2d0c8b71-6a5e-4e0f-9d3b-0a1e5c7f2101")>
    Public Interface Workbooks
        Inherits IEnumerable
        Default ReadOnly Property Item(Index As Object) As Workbook
        Function Open(Filename As String, <[Optional]> UpdateLinks As Object, <[Optional]> [ReadOnly] As Object,
                      <[Optional]> Format As Object, <[Optional]> Password As Object, <[Optional]> WriteResPassword As Object,
                      <[Optional]> IgnoreReadOnlyRecommended As Object, <[Optional]> Origin As Object, <[Optional]> Delimiter As Object,
                      <[Optional]> Editable As Object, <[Optional]> Notify As Object, <[Optional]> Converter As Object,
                      <[Optional]> AddToMru As Object, <[Optional]> Local As Object, <[Optional]> CorruptLoad As Object) As Workbook
    End Interface

    ''' <summary>
    ''' In Excel's interop, Workbook gets its members by inheriting _Workbook and the workbook
    ''' events interface, and it carries a CoClass attribute. This stub declares the members
    ''' directly and has no workbook events.
    ''' </summary>
    <ComImport, Guid("2d0c8b71-6a5e-4e0f-9d3b-0a1e5c7f2102")>
    Public Interface Workbook
        ReadOnly Property Name As String
        ReadOnly Property Path As String
        ReadOnly Property FullName As String
        Property Saved As Boolean
        ReadOnly Property [ReadOnly] As Boolean
        <Dynamic> ReadOnly Property ActiveSheet As Object
        ReadOnly Property Worksheets As Sheets
        ReadOnly Property Sheets As Sheets
        ReadOnly Property Names As Names
        ReadOnly Property Windows As Windows
        Sub Activate()
    End Interface

    <ComImport, Guid("2d0c8b71-6a5e-4e0f-9d3b-0a1e5c7f2103")>
    Public Interface Sheets
        Inherits IEnumerable
        ReadOnly Property Count As Integer
        <Dynamic> Default ReadOnly Property Item(Index As Object) As Object
        Function Add(<[Optional]> Before As Object, <[Optional]> After As Object, <[Optional]> Count As Object,
                     <[Optional]> Type As Object) As <Dynamic> Object
    End Interface

    <ComImport, Guid("2d0c8b71-6a5e-4e0f-9d3b-0a1e5c7f2104")>
    Public Interface Names
        Inherits IEnumerable
        Function Item(<[Optional]> Index As Object, <[Optional]> IndexLocal As Object, <[Optional]> RefersTo As Object) As Name
        Function Add(<[Optional]> Name As Object, <[Optional]> RefersTo As Object, <[Optional]> Visible As Object,
                     <[Optional]> MacroType As Object, <[Optional]> ShortcutKey As Object, <[Optional]> Category As Object,
                     <[Optional]> NameLocal As Object, <[Optional]> RefersToLocal As Object, <[Optional]> CategoryLocal As Object,
                     <[Optional]> RefersToR1C1 As Object, <[Optional]> RefersToR1C1Local As Object) As Name
    End Interface

    <ComImport, Guid("2d0c8b71-6a5e-4e0f-9d3b-0a1e5c7f2105")>
    Public Interface Name
        Property Name As String
        <Dynamic> Property RefersTo As Object
        Property Comment As String
        Property Visible As Boolean
        <Dynamic> ReadOnly Property Parent As Object
        Sub Delete()
    End Interface

    <ComImport, Guid("2d0c8b71-6a5e-4e0f-9d3b-0a1e5c7f2106")>
    Public Interface _Worksheet
        Property Name As String
        Property Visible As XlSheetVisibility
        ReadOnly Property Names As Names
        ReadOnly Property Cells As Range
        ReadOnly Property Rows As Range
        ReadOnly Property Columns As Range
        ReadOnly Property UsedRange As Range
        ReadOnly Property Range(Cell1 As Object, <[Optional]> Cell2 As Object) As Range
        ReadOnly Property Comments As Comments
        ReadOnly Property ListObjects As ListObjects
        ReadOnly Property PageSetup As PageSetup
        Sub Activate()
        Sub Calculate()
        Sub Delete()
        Function Evaluate(Name As Object) As <Dynamic> Object
        Function ChartObjects(<[Optional]> Index As Object) As <Dynamic> Object
        Function PivotTables(<[Optional]> Index As Object) As <Dynamic> Object
    End Interface

    ''' <summary>
    ''' In Excel's interop, Worksheet also inherits the sheet events interface and carries a CoClass
    ''' attribute. This Worksheet inherits only _Worksheet, so it raises no sheet events.
    ''' </summary>
    <ComImport, Guid("2d0c8b71-6a5e-4e0f-9d3b-0a1e5c7f2107")>
    Public Interface Worksheet
        Inherits _Worksheet
    End Interface

    <ComImport, Guid("2d0c8b71-6a5e-4e0f-9d3b-0a1e5c7f2108")>
    Public Interface Comments
        Inherits IEnumerable
    End Interface

    <ComImport, Guid("2d0c8b71-6a5e-4e0f-9d3b-0a1e5c7f2109")>
    Public Interface Comment
        ReadOnly Property Author As String
        <Dynamic> ReadOnly Property Parent As Object
        Function Text(<[Optional]> NewText As Object, <[Optional]> Start As Object, <[Optional]> Overwrite As Object) As String
        Sub Delete()
    End Interface

    <ComImport, Guid("2d0c8b71-6a5e-4e0f-9d3b-0a1e5c7f2110")>
    Public Interface PivotTables
        Inherits IEnumerable
    End Interface

    <ComImport, Guid("2d0c8b71-6a5e-4e0f-9d3b-0a1e5c7f2111")>
    Public Interface PivotTable
        Property Name As String
        <Dynamic> ReadOnly Property SourceData As Object
    End Interface

End Namespace
