' Stand-in for Microsoft.Office.Interop.Excel (Excel's COM object model): embedded charts, their
' series, axes, titles and legends, with only the members the project calls.
Imports System.Runtime.CompilerServices
Imports System.Runtime.InteropServices

Namespace Microsoft.Office.Interop.Excel

    <ComImport, Guid("2d0c8b71-6a5e-4e0f-9d3b-0a1e5c7f2401")>
    Public Interface ChartObjects
        Inherits IEnumerable
        ReadOnly Property Count As Integer
        Function Item(Index As Object) As <Dynamic> Object
        Function Add(Left As Double, Top As Double, Width As Double, Height As Double) As ChartObject
    End Interface

    <ComImport, Guid("2d0c8b71-6a5e-4e0f-9d3b-0a1e5c7f2402")>
    Public Interface ChartObject
        Property Name As String
        ReadOnly Property Chart As Chart
        Property Left As Double
        Property Top As Double
        Property Width As Double
        Property Height As Double
        ReadOnly Property TopLeftCell As Range
        ReadOnly Property BottomRightCell As Range
        Function Delete() As <Dynamic> Object
    End Interface

    <ComImport, Guid("2d0c8b71-6a5e-4e0f-9d3b-0a1e5c7f2403")>
    Public Interface _Chart
        <Dynamic> ReadOnly Property Parent As Object
        Property ChartType As XlChartType
        <Dynamic> Property ChartStyle As Object
        Property HasTitle As Boolean
        ReadOnly Property ChartTitle As ChartTitle
        Property HasLegend As Boolean
        ReadOnly Property Legend As Legend
        Property HasAxis(<[Optional]> Index1 As Object, <[Optional]> Index2 As Object) As Boolean
        Function Axes(<[Optional]> Type As Object, Optional AxisGroup As XlAxisGroup = XlAxisGroup.xlPrimary) As <Dynamic> Object
        Function SeriesCollection(<[Optional]> Index As Object) As <Dynamic> Object
        Sub Paste(<[Optional]> Type As Object)
        Sub SetSourceData(Source As Range, <[Optional]> PlotBy As Object)
        Function Export(Filename As String, <[Optional]> FilterName As Object, <[Optional]> Interactive As Object) As Boolean
    End Interface

    ''' <summary>
    ''' In Excel's interop, Chart also inherits the chart events interface and carries a CoClass
    ''' attribute. This Chart inherits only _Chart, so it exposes no chart events and cannot be
    ''' created with New.
    ''' </summary>
    <ComImport, Guid("2d0c8b71-6a5e-4e0f-9d3b-0a1e5c7f2404")>
    Public Interface Chart
        Inherits _Chart
    End Interface

    <ComImport, Guid("2d0c8b71-6a5e-4e0f-9d3b-0a1e5c7f2405")>
    Public Interface ChartTitle
        Property Text As String
    End Interface

    <ComImport, Guid("2d0c8b71-6a5e-4e0f-9d3b-0a1e5c7f2406")>
    Public Interface Legend
        Property Position As XlLegendPosition
    End Interface

    <ComImport, Guid("2d0c8b71-6a5e-4e0f-9d3b-0a1e5c7f2407")>
    Public Interface SeriesCollection
        Inherits IEnumerable
        ReadOnly Property Count As Integer
        Function Item(Index As Object) As Series
        Function NewSeries() As Series
    End Interface

    <ComImport, Guid("2d0c8b71-6a5e-4e0f-9d3b-0a1e5c7f2408")>
    Public Interface Series
        <Dynamic> ReadOnly Property Parent As Object
        Property Name As String
        Property Formula As String
        Property ChartType As XlChartType
        Property AxisGroup As XlAxisGroup
        Property PlotOrder As Integer
        <Dynamic> Property Values As Object
        <Dynamic> Property XValues As Object
        <Dynamic> Property BubbleSizes As Object
        Property MarkerStyle As XlMarkerStyle
        Property MarkerSize As Integer
        Property MarkerBackgroundColor As Integer
        Property MarkerForegroundColor As Integer
        Property MarkerBackgroundColorIndex As XlColorIndex
        <Dynamic> ReadOnly Property Format As Object
        Function Points(<[Optional]> Index As Object) As <Dynamic> Object
        Function Delete() As <Dynamic> Object
    End Interface

    <ComImport, Guid("2d0c8b71-6a5e-4e0f-9d3b-0a1e5c7f2409")>
    Public Interface Point
        <Dynamic> ReadOnly Property Format As Object
    End Interface

    <ComImport, Guid("2d0c8b71-6a5e-4e0f-9d3b-0a1e5c7f2410")>
    Public Interface Axis
        Property HasTitle As Boolean
        ReadOnly Property AxisTitle As AxisTitle
        Property ScaleType As XlScaleType
        Property LogBase As Double
        Property MinimumScale As Double
        Property MinimumScaleIsAuto As Boolean
        Property MaximumScale As Double
        Property MaximumScaleIsAuto As Boolean
        Property MajorUnit As Double
        Property MajorUnitIsAuto As Boolean
        Property MinorUnit As Double
        Property MinorUnitIsAuto As Boolean
        Property Crosses As XlAxisCrosses
        Property ReversePlotOrder As Boolean
        Property HasMajorGridlines As Boolean
        Property TickLabelPosition As XlTickLabelPosition
        ReadOnly Property TickLabels As TickLabels
    End Interface

    <ComImport, Guid("2d0c8b71-6a5e-4e0f-9d3b-0a1e5c7f2411")>
    Public Interface AxisTitle
        Property Text As String
    End Interface

    <ComImport, Guid("2d0c8b71-6a5e-4e0f-9d3b-0a1e5c7f2412")>
    Public Interface TickLabels
        <Dynamic> Property NumberFormat As Object
    End Interface

End Namespace
