' Stand-in for Microsoft.Office.Interop.Excel (Excel's COM object model): conditional formats, data
' validation, page setup and tables (ListObjects), with only the members the project calls.
Imports System.Runtime.CompilerServices
Imports System.Runtime.InteropServices

Namespace Microsoft.Office.Interop.Excel

    <ComImport, Guid("2d0c8b71-6a5e-4e0f-9d3b-0a1e5c7f2301")>
    Public Interface FormatConditions
        Inherits IEnumerable
        ReadOnly Property Count As Integer
        Function Item(Index As Object) As <Dynamic> Object
        Function Add(Type As XlFormatConditionType, <[Optional]> [Operator] As Object, <[Optional]> Formula1 As Object,
                     <[Optional]> Formula2 As Object, <[Optional]> [String] As Object, <[Optional]> TextOperator As Object,
                     <[Optional]> DateOperator As Object, <[Optional]> ScopeType As Object) As <Dynamic> Object
        Sub Delete()
    End Interface

    <ComImport, Guid("2d0c8b71-6a5e-4e0f-9d3b-0a1e5c7f2302")>
    Public Interface FormatCondition
        ReadOnly Property Type As Integer
        ReadOnly Property [Operator] As Integer
        ReadOnly Property Formula1 As String
        ReadOnly Property Formula2 As String
        ReadOnly Property Interior As Interior
        ReadOnly Property Font As Font
        ReadOnly Property AppliesTo As Range
        Property StopIfTrue As Boolean
        Sub SetLastPriority()
    End Interface

    <ComImport, Guid("2d0c8b71-6a5e-4e0f-9d3b-0a1e5c7f2303")>
    Public Interface Validation
        ReadOnly Property Type As Integer
        ReadOnly Property [Operator] As Integer
        ReadOnly Property Formula1 As String
        ReadOnly Property Formula2 As String
        Property IgnoreBlank As Boolean
        Property InputTitle As String
        Property InputMessage As String
        Property ErrorTitle As String
        Property ErrorMessage As String
        Property ShowInput As Boolean
        Property ShowError As Boolean
        Sub Add(Type As XlDVType, <[Optional]> AlertStyle As Object, <[Optional]> [Operator] As Object,
                <[Optional]> Formula1 As Object, <[Optional]> Formula2 As Object)
        Sub Delete()
    End Interface

    <ComImport, Guid("2d0c8b71-6a5e-4e0f-9d3b-0a1e5c7f2304")>
    Public Interface PageSetup
        Property PrintArea As String
        Property PrintTitleRows As String
        Property Orientation As XlPageOrientation
        <Dynamic> Property Zoom As Object
        <Dynamic> Property FitToPagesWide As Object
        <Dynamic> Property FitToPagesTall As Object
    End Interface

    <ComImport, Guid("2d0c8b71-6a5e-4e0f-9d3b-0a1e5c7f2305")>
    Public Interface ListObjects
        Inherits IEnumerable
        Default ReadOnly Property Item(Index As Object) As ListObject
        Function Add(Optional SourceType As XlListObjectSourceType = XlListObjectSourceType.xlSrcRange, Optional Source As Object = Nothing,
                     Optional LinkSource As Object = Nothing, Optional XlListObjectHasHeaders As XlYesNoGuess = XlYesNoGuess.xlGuess,
                     Optional Destination As Object = Nothing, Optional TableStyleName As Object = Nothing) As ListObject
    End Interface

    <ComImport, Guid("2d0c8b71-6a5e-4e0f-9d3b-0a1e5c7f2306")>
    Public Interface ListObject
        Property Name As String
        <Dynamic> ReadOnly Property Parent As Object
        ReadOnly Property Range As Range
        ReadOnly Property ListRows As ListRows
        ReadOnly Property ListColumns As ListColumns
        Property ShowHeaders As Boolean
        Property ShowTotals As Boolean
        <Dynamic> Property TableStyle As Object
        Sub Resize(Range As Range)
        Sub Unlist()
        Sub Delete()
    End Interface

    <ComImport, Guid("2d0c8b71-6a5e-4e0f-9d3b-0a1e5c7f2311")>
    Public Interface TableStyle
        ReadOnly Property Name As String
    End Interface

    <ComImport, Guid("2d0c8b71-6a5e-4e0f-9d3b-0a1e5c7f2307")>
    Public Interface ListRows
        Inherits IEnumerable
        ReadOnly Property Count As Integer
        Default ReadOnly Property Item(Index As Object) As ListRow
        Function Add(<[Optional]> Position As Object, <[Optional]> AlwaysInsert As Object) As ListRow
    End Interface

    <ComImport, Guid("2d0c8b71-6a5e-4e0f-9d3b-0a1e5c7f2308")>
    Public Interface ListRow
        ReadOnly Property Range As Range
        Sub Delete()
    End Interface

    <ComImport, Guid("2d0c8b71-6a5e-4e0f-9d3b-0a1e5c7f2309")>
    Public Interface ListColumns
        Inherits IEnumerable
        ReadOnly Property Count As Integer
        Default ReadOnly Property Item(Index As Object) As ListColumn
        Function Add(<[Optional]> Position As Object) As ListColumn
    End Interface

    <ComImport, Guid("2d0c8b71-6a5e-4e0f-9d3b-0a1e5c7f2310")>
    Public Interface ListColumn
        Property Name As String
        ReadOnly Property DataBodyRange As Range
        Sub Delete()
    End Interface

End Namespace
