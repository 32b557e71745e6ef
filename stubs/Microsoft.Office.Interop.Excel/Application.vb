' Stand-in for Microsoft.Office.Interop.Excel (Excel's COM object model): the Application object,
' its events and the application-level helpers the project calls. Excel cannot run here; a host or
' a test may implement these interfaces.
Imports System.Runtime.CompilerServices
Imports System.Runtime.InteropServices

Namespace Microsoft.Office.Interop.Excel

    ''' <summary>
    ''' Excel's own interop gives each of these interfaces the ID that Excel's type library declares
    ''' for it, but the IDs in this stub differ from those. A live Excel COM object therefore will
    ''' not cast to these interfaces.
    ''' </summary>
    <ComImport, Guid("2d0c8b71-6a5e-4e0f-9d3b-0a1e5c7f2001")>
    Public Interface _Application
        ReadOnly Property Application As Application
        ReadOnly Property Version As String
        ReadOnly Property Build As Integer
        ReadOnly Property ActiveWorkbook As Workbook
        <Dynamic> ReadOnly Property ActiveSheet As Object
        ReadOnly Property ActiveCell As Range
        ReadOnly Property ActiveWindow As Window
        <Dynamic> ReadOnly Property Selection As Object
        ReadOnly Property Workbooks As Workbooks
        ReadOnly Property WorksheetFunction As WorksheetFunction
        ReadOnly Property AutoCorrect As AutoCorrect
        <Dynamic> ReadOnly Property CommandBars As Object
        <Dynamic> ReadOnly Property LanguageSettings As Object
        ReadOnly Property Range(Cell1 As Object, <[Optional]> Cell2 As Object) As Range
        <Dynamic> ReadOnly Property International(<[Optional]> Index As Object) As Object
        Property DisplayAlerts As Boolean
        Property ScreenUpdating As Boolean
        Property EnableEvents As Boolean
        Property Interactive As Boolean
        Property PrintCommunication As Boolean
        Property UseSystemSeparators As Boolean
        Property ReferenceStyle As XlReferenceStyle
        Property Calculation As XlCalculation
        ReadOnly Property CalculationState As XlCalculationState
        ReadOnly Property CalculationVersion As Integer
        Property Iteration As Boolean
        Property MaxIterations As Integer
        Property MaxChange As Double
        Sub Calculate()
        Sub CalculateFull()
        Sub CalculateFullRebuild()
        Function Evaluate(Name As Object) As <Dynamic> Object
        Function ExecuteExcel4Macro([String] As String) As <Dynamic> Object
        Function ConvertFormula(Formula As Object, FromReferenceStyle As XlReferenceStyle, <[Optional]> ToReferenceStyle As Object,
                                <[Optional]> ToAbsolute As Object, <[Optional]> RelativeTo As Object) As <Dynamic> Object
        Function InputBox(Prompt As String, <[Optional]> Title As Object, <[Optional]> [Default] As Object, <[Optional]> Left As Object,
                          <[Optional]> Top As Object, <[Optional]> HelpFile As Object, <[Optional]> HelpContextID As Object,
                          <[Optional]> Type As Object) As <Dynamic> Object
        Function Intersect(Arg1 As Range, Arg2 As Range, <[Optional]> Arg3 As Object, <[Optional]> Arg4 As Object) As Range
        Function Run(<[Optional]> Macro As Object,
                     <[Optional]> Arg1 As Object, <[Optional]> Arg2 As Object, <[Optional]> Arg3 As Object, <[Optional]> Arg4 As Object,
                     <[Optional]> Arg5 As Object, <[Optional]> Arg6 As Object, <[Optional]> Arg7 As Object, <[Optional]> Arg8 As Object,
                     <[Optional]> Arg9 As Object, <[Optional]> Arg10 As Object, <[Optional]> Arg11 As Object, <[Optional]> Arg12 As Object,
                     <[Optional]> Arg13 As Object, <[Optional]> Arg14 As Object, <[Optional]> Arg15 As Object, <[Optional]> Arg16 As Object,
                     <[Optional]> Arg17 As Object, <[Optional]> Arg18 As Object, <[Optional]> Arg19 As Object, <[Optional]> Arg20 As Object,
                     <[Optional]> Arg21 As Object, <[Optional]> Arg22 As Object, <[Optional]> Arg23 As Object, <[Optional]> Arg24 As Object,
                     <[Optional]> Arg25 As Object, <[Optional]> Arg26 As Object, <[Optional]> Arg27 As Object, <[Optional]> Arg28 As Object,
                     <[Optional]> Arg29 As Object, <[Optional]> Arg30 As Object) As <Dynamic> Object
    End Interface

    Public Delegate Sub AppEvents_SheetActivateEventHandler(Sh As Object)
    Public Delegate Sub AppEvents_SheetSelectionChangeEventHandler(Sh As Object, Target As Range)
    Public Delegate Sub AppEvents_WorkbookActivateEventHandler(Wb As Workbook)
    Public Delegate Sub AppEvents_WorkbookBeforeCloseEventHandler(Wb As Workbook, ByRef Cancel As Boolean)

    ''' <summary>The application events whose handlers the ribbon and the file generator carry.</summary>
    <ComImport, Guid("2d0c8b71-6a5e-4e0f-9d3b-0a1e5c7f2002")>
    Public Interface AppEvents_Event
        ''' <summary>
        ''' Excel's interop ties this interface to Excel's COM event source with a ComEventInterface
        ''' attribute, so a handler added there is wired to Excel's connection points. This stub has
        ''' no such attribute, so these events fire only when the object that implements the
        ''' interface raises them itself.
        ''' </summary>
        Event SheetActivate As AppEvents_SheetActivateEventHandler
        Event SheetSelectionChange As AppEvents_SheetSelectionChangeEventHandler
        Event WorkbookActivate As AppEvents_WorkbookActivateEventHandler
        Event WorkbookBeforeClose As AppEvents_WorkbookBeforeCloseEventHandler
    End Interface

    ''' <summary>
    ''' Excel's interop marks Application with a CoClass attribute, so New Application starts Excel.
    ''' This stub has no CoClass, so New cannot be used on it, and an instance has to come from a
    ''' host or a test that implements it.
    ''' </summary>
    <ComImport, Guid("2d0c8b71-6a5e-4e0f-9d3b-0a1e5c7f2003")>
    Public Interface Application
        Inherits _Application, AppEvents_Event
    End Interface

    <ComImport, Guid("2d0c8b71-6a5e-4e0f-9d3b-0a1e5c7f2004")>
    Public Interface AutoCorrect
        Property AutoExpandListRange As Boolean
        Property AutoFillFormulasInLists As Boolean
    End Interface

    <ComImport, Guid("2d0c8b71-6a5e-4e0f-9d3b-0a1e5c7f2005")>
    Public Interface WorksheetFunction
        Function Text(Arg1 As Object, Arg2 As String) As String
    End Interface

    <ComImport, Guid("2d0c8b71-6a5e-4e0f-9d3b-0a1e5c7f2006")>
    Public Interface Window
        ReadOnly Property Hwnd As Integer
        Property Visible As Boolean
        Property FreezePanes As Boolean
        Property SplitRow As Integer
        Property SplitColumn As Integer
        Property ScrollRow As Integer
        Property ScrollColumn As Integer
    End Interface

    <ComImport, Guid("2d0c8b71-6a5e-4e0f-9d3b-0a1e5c7f2007")>
    Public Interface Windows
        Inherits IEnumerable
        Default ReadOnly Property Item(Index As Object) As Window
    End Interface

End Namespace
