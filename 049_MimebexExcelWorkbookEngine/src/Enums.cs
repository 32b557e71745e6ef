namespace Mimebex.Excel.WorkbookEngine;

/// <summary>What to clear from a range.</summary>
public enum ClearTarget
{
    /// <summary>Just the contents — values and formulas.</summary>
    Contents,
    /// <summary>Just the number formats — contents stay.</summary>
    Formats,
    /// <summary>Contents, formats and all.</summary>
    All,
}

/// <summary>Which way recalculation works under the host.</summary>
public enum EngineCalculationMode
{
    /// <summary>Recalculate whenever a formula or value changes.</summary>
    Automatic,
    /// <summary>Recalculate on changes, but leave data tables alone.</summary>
    AutomaticExceptTables,
    /// <summary>Recalculate only on an explicit command — and F9.</summary>
    Manual,
}

/// <summary>Whether a workbook has calculations in flight — Excel's <c>CalculationState</c>.</summary>
public enum EngineCalculationState
{
    /// <summary>Everything's calculated — <c>xlDone</c>.</summary>
    Done,
    /// <summary>A calculation is running right now — <c>xlCalculating</c>.</summary>
    Calculating,
    /// <summary>Calculations are outstanding, nothing mid-flight — <c>xlPending</c>.</summary>
    Pending,
}

/// <summary>What a recalculation covers.</summary>
public enum EngineCalculationType
{
    /// <summary>Only the cells that need it — the F9 equivalent.</summary>
    Recalculate,
    /// <summary>Every formula, whether or not it needs it.</summary>
    Full,
    /// <summary>Every formula, with the dependency tree rebuilt first — rarely needed, and slow.</summary>
    FullRebuild,
}

/// <summary>A chart's type — the values are Excel's <c>XlChartType</c> constants.</summary>
public enum EngineChartType
{
    /// <summary>Vertical bars, side by side — <c>xlColumnClustered</c>.</summary>
    ColumnClustered = 51,
    /// <summary>Vertical bars, stacked — <c>xlColumnStacked</c>.</summary>
    ColumnStacked = 52,
    /// <summary>Vertical bars, stacked to 100% — <c>xlColumnStacked100</c>.</summary>
    ColumnStacked100 = 53,
    /// <summary>3D vertical bars, side by side — <c>xl3DColumnClustered</c>.</summary>
    ColumnClustered3D = 54,
    /// <summary>3D vertical bars, stacked — <c>xl3DColumnStacked</c>.</summary>
    ColumnStacked3D = 55,
    /// <summary>3D vertical bars, stacked to 100% — <c>xl3DColumnStacked100</c>.</summary>
    ColumnStacked1003D = 56,
    /// <summary>3D columns — <c>xl3DColumn</c>.</summary>
    Column3D = -4100,
    /// <summary>Horizontal bars, side by side — <c>xlBarClustered</c>.</summary>
    BarClustered = 57,
    /// <summary>Horizontal bars, stacked — <c>xlBarStacked</c>.</summary>
    BarStacked = 58,
    /// <summary>Horizontal bars, stacked to 100% — <c>xlBarStacked100</c>.</summary>
    BarStacked100 = 59,
    /// <summary>3D horizontal bars, side by side — <c>xl3DBarClustered</c>.</summary>
    BarClustered3D = 60,
    /// <summary>3D horizontal bars, stacked — <c>xl3DBarStacked</c>.</summary>
    BarStacked3D = 61,
    /// <summary>3D horizontal bars, stacked to 100% — <c>xl3DBarStacked100</c>.</summary>
    BarStacked1003D = 62,
    /// <summary>A line with no markers at the data points — <c>xlLine</c>.</summary>
    Line = 4,
    /// <summary>A line with no markers, stacked — <c>xlLineStacked</c>.</summary>
    LineStacked = 63,
    /// <summary>A line with no markers, stacked to 100% — <c>xlLineStacked100</c>.</summary>
    LineStacked100 = 64,
    /// <summary>A line with a marker at each data point — <c>xlLineMarkers</c>.</summary>
    LineMarkers = 65,
    /// <summary>A marked line, stacked — <c>xlLineMarkersStacked</c>.</summary>
    LineMarkersStacked = 66,
    /// <summary>A marked line, stacked to 100% — <c>xlLineMarkersStacked100</c>.</summary>
    LineMarkersStacked100 = 67,
    /// <summary>3D lines — <c>xl3DLine</c>.</summary>
    Line3D = -4101,
    /// <summary>A pie — <c>xlPie</c>.</summary>
    Pie = 5,
    /// <summary>A pie of a pie — <c>xlPieOfPie</c>.</summary>
    PieOfPie = 68,
    /// <summary>A pie with its wedges spread apart — <c>xlPieExploded</c>.</summary>
    PieExploded = 69,
    /// <summary>A 3D pie with its wedges spread apart — <c>xl3DPieExploded</c>.</summary>
    PieExploded3D = 70,
    /// <summary>Bar of pie — <c>xlBarOfPie</c>.</summary>
    BarOfPie = 71,
    /// <summary>A 3D pie — <c>xl3DPie</c>.</summary>
    Pie3D = -4102,
    /// <summary>Points connected by a smooth line — <c>xlXYScatterSmooth</c>.</summary>
    XYScatterSmooth = 72,
    /// <summary>Points connected by a smooth line, no markers — <c>xlXYScatterSmoothNoMarkers</c>.</summary>
    XYScatterSmoothNoMarkers = 73,
    /// <summary>Points connected by straight lines — <c>xlXYScatterLines</c>.</summary>
    XYScatterLines = 74,
    /// <summary>Points connected by straight lines, no markers — <c>xlXYScatterLinesNoMarkers</c>.</summary>
    XYScatterLinesNoMarkers = 75,
    /// <summary>Points, no connecting lines — <c>xlXYScatter</c>, Excel's "Scatter" chart.</summary>
    XYScatter = -4169,
    /// <summary>Filled area — <c>xlArea</c>.</summary>
    Area = 1,
    /// <summary>Filled area, stacked — <c>xlAreaStacked</c>.</summary>
    AreaStacked = 76,
    /// <summary>Filled area, stacked to 100% — <c>xlAreaStacked100</c>.</summary>
    AreaStacked100 = 77,
    /// <summary>3D filled area, stacked — <c>xl3DAreaStacked</c>.</summary>
    AreaStacked3D = 78,
    /// <summary>3D filled area, stacked to 100% — <c>xl3DAreaStacked100</c>.</summary>
    AreaStacked1003D = 79,
    /// <summary>3D filled area — <c>xl3DArea</c>.</summary>
    Area3D = -4098,
    /// <summary>A doughnut — <c>xlDoughnut</c>.</summary>
    Doughnut = -4120,
    /// <summary>A doughnut with its rings spread apart — <c>xlDoughnutExploded</c>.</summary>
    DoughnutExploded = 80,
    /// <summary>A radar chart — <c>xlRadar</c>.</summary>
    Radar = -4151,
    /// <summary>A marked radar chart — <c>xlRadarMarkers</c>.</summary>
    RadarMarkers = 81,
    /// <summary>A filled radar chart — <c>xlRadarFilled</c>.</summary>
    RadarFilled = 82,
    /// <summary>A 3D surface — <c>xlSurface</c>.</summary>
    Surface = 83,
    /// <summary>A 3D surface, wireframe — <c>xlSurfaceWireframe</c>.</summary>
    SurfaceWireframe = 84,
    /// <summary>A 3D surface, top view — <c>xlSurfaceTopView</c>.</summary>
    SurfaceTopView = 85,
    /// <summary>A 3D surface, wireframe, top view — <c>xlSurfaceTopViewWireframe</c>.</summary>
    SurfaceTopViewWireframe = 86,
    /// <summary>A bubble chart — <c>xlBubble</c>.</summary>
    Bubble = 15,
    /// <summary>A bubble chart with a 3D effect — <c>xlBubble3DEffect</c>.</summary>
    Bubble3DEffect = 87,
    /// <summary>A stock chart of high, low and close — <c>xlStockHLC</c>.</summary>
    StockHLC = 88,
    /// <summary>A stock chart of open, high, low and close — <c>xlStockOHLC</c>.</summary>
    StockOHLC = 89,
    /// <summary>A volume-high-low-close stock chart — <c>xlStockVHLC</c>.</summary>
    StockVHLC = 90,
    /// <summary>A volume-open-high-low-close stock chart — <c>xlStockVOHLC</c>.</summary>
    StockVOHLC = 91,
}

/// <summary>A comparison operator — how a cell's value is tested against one or two formulas.</summary>
public enum EngineComparison
{
    /// <summary>Within a range — needs two formulas.</summary>
    Between,
    /// <summary>Outside a range — needs two formulas.</summary>
    NotBetween,
    /// <summary>Equal to.</summary>
    Equal,
    /// <summary>Not equal to.</summary>
    NotEqual,
    /// <summary>Greater than.</summary>
    GreaterThan,
    /// <summary>Less than.</summary>
    LessThan,
    /// <summary>Greater than or equal to.</summary>
    GreaterThanOrEqual,
    /// <summary>Less than or equal to.</summary>
    LessThanOrEqual,
}

/// <summary>How a range shifts the cells beside it when cells are deleted.</summary>
public enum EngineDeleteShift
{
    /// <summary>Cells beyond close the gap upward.</summary>
    Up,
    /// <summary>Cells beyond close the gap leftward.</summary>
    Left,
}

/// <summary>A conditional-format rule's test — Excel's two flavours.</summary>
public enum EngineConditionalFormatType
{
    /// <summary>A formula the cell satisfies, or it doesn't — <c>xlExpression</c>.</summary>
    Expression,
    /// <summary>A comparison of the cell's value against formulas — <c>xlCellValue</c>.</summary>
    CellValue,
}

/// <summary>Horizontal alignment within a cell.</summary>
public enum EngineHorizontalAlignment
{
    /// <summary>Default per value type — numbers right, text left.</summary>
    General,
    /// <summary>Left.</summary>
    Left,
    /// <summary>Center.</summary>
    Center,
    /// <summary>Right.</summary>
    Right,
    /// <summary>Repeat/fill.</summary>
    Fill,
    /// <summary>Justified across the cell.</summary>
    Justify,
    /// <summary>Centered across a selection's cells — Excel's "Center across selection".</summary>
    CenterAcrossSelection,
    /// <summary>Distributed across the cell.</summary>
    Distributed,
}

/// <summary>Vertical alignment within a cell.</summary>
public enum EngineVerticalAlignment
{
    /// <summary>Top.</summary>
    Top,
    /// <summary>Center.</summary>
    Center,
    /// <summary>Bottom.</summary>
    Bottom,
    /// <summary>Justified vertically.</summary>
    Justify,
    /// <summary>Distributed vertically.</summary>
    Distributed,
}

/// <summary>Which way surrounding cells shift to make room when cells are inserted.</summary>
public enum EngineInsertShift
{
    /// <summary>Cells shift down.</summary>
    Down,
    /// <summary>Cells shift right.</summary>
    Right,
}

/// <summary>Where an axis crosses the other one — automatically, at its minimum, or at its maximum.</summary>
public enum EngineAxisPosition
{
    /// <summary>Where Excel places it by default.</summary>
    Automatic,
    /// <summary>All the way down at the minimum.</summary>
    Minimum,
    /// <summary>All the way up at the maximum.</summary>
    Maximum,
}

/// <summary>Where a chart's axis tick labels sit, against the plot area.</summary>
public enum EngineTickLabelPosition
{
    /// <summary>Just beside the axis — the default.</summary>
    NextToAxis,
    /// <summary>At the axis's high end.</summary>
    High,
    /// <summary>At the axis's low end.</summary>
    Low,
    /// <summary>Hidden altogether.</summary>
    None,
}

/// <summary>Where a chart's legend sits — or <c>Custom</c>, for a legend placed by hand outside the predefined positions.</summary>
public enum EngineLegendPosition
{
    /// <summary>Above the plot area — <c>xlLegendPositionTop</c>.</summary>
    Top,
    /// <summary>Below the plot area — <c>xlLegendPositionBottom</c>.</summary>
    Bottom,
    /// <summary>To the left of the plot area — <c>xlLegendPositionLeft</c>.</summary>
    Left,
    /// <summary>To the right of the plot area — <c>xlLegendPositionRight</c>.</summary>
    Right,
    /// <summary>In the corner — <c>xlLegendPositionCorner</c>.</summary>
    Corner,
    /// <summary>Placed by hand, somewhere none of the predefined positions describe.</summary>
    Custom,
}

/// <summary>An axis's group — a chart's primary axes or, on a combination chart, its secondary ones.</summary>
public enum EngineAxisGroup
{
    /// <summary>The usual case — one primary axis pair.</summary>
    Primary,
    /// <summary>The second axis pair on a combination chart — <c>xlSecondary</c>.</summary>
    Secondary,
}

/// <summary>Which of a chart's axes a <c>GetChartAxis</c>/<c>SetChartAxis</c> call targets.</summary>
public enum EngineAxisType
{
    /// <summary>The category axis.</summary>
    Category,
    /// <summary>The value axis.</summary>
    Value,
}

/// <summary>A line's drawn dash pattern.</summary>
public enum EngineLineStyle
{
    /// <summary>No line at all.</summary>
    None,
    /// <summary>An unbroken line — <c>xlContinuous</c>.</summary>
    Continuous,
    /// <summary>Dashed — <c>xlDash</c>.</summary>
    Dash,
    /// <summary>Dash-dot — <c>xlDashDot</c>.</summary>
    DashDot,
    /// <summary>Dash-dot-dot — <c>xlDashDotDot</c>.</summary>
    DashDotDot,
    /// <summary>Dotted — <c>xlDot</c>.</summary>
    Dot,
    /// <summary>Two parallel lines — <c>xlDouble</c>.</summary>
    Double,
}

/// <summary>A point-marker glyph's shape.</summary>
public enum EngineMarkerStyle
{
    /// <summary>No marker.</summary>
    None,
    /// <summary>A circle — <c>xlMarkerStyleCircle</c>.</summary>
    Circle,
    /// <summary>A square — <c>xlMarkerStyleSquare</c>.</summary>
    Square,
    /// <summary>A diamond — <c>xlMarkerStyleDiamond</c>.</summary>
    Diamond,
    /// <summary>A triangle — <c>xlMarkerStyleTriangle</c>.</summary>
    Triangle,
    /// <summary>An X — <c>xlMarkerStyleX</c>.</summary>
    X,
    /// <summary>A plus sign — <c>xlMarkerStylePlus</c>.</summary>
    Plus,
    /// <summary>A star — <c>xlMarkerStyleStar</c>.</summary>
    Star,
    /// <summary>A dash — <c>xlMarkerStyleDash</c>.</summary>
    Dash,
    /// <summary>A small dot — <c>xlMarkerStyleDot</c>.</summary>
    Dot,
}

/// <summary>Which border edge of a range — Excel's <c>Borders</c> collection, trimmed to six.</summary>
public enum EngineBorderSide
{
    /// <summary>The range's top edge — <c>xlEdgeTop</c>.</summary>
    EdgeTop,
    /// <summary>The range's bottom edge — <c>xlEdgeBottom</c>.</summary>
    EdgeBottom,
    /// <summary>The range's left edge — <c>xlEdgeLeft</c>.</summary>
    EdgeLeft,
    /// <summary>The range's right edge — <c>xlEdgeRight</c>.</summary>
    EdgeRight,
    /// <summary>The vertical borders between columns, inside the range — <c>xlInsideVertical</c>.</summary>
    InsideVertical,
    /// <summary>The horizontal borders between rows, inside the range — <c>xlInsideHorizontal</c>.</summary>
    InsideHorizontal,
}

/// <summary>How heavy a border line is drawn — Excel's four weights.</summary>
public enum EngineBorderWeight
{
    /// <summary>The thinnest of the four — a hairline.</summary>
    Hairline,
    /// <summary>A standard thin line.</summary>
    Thin,
    /// <summary>A medium line.</summary>
    Medium,
    /// <summary>The heaviest — a thick line.</summary>
    Thick,
}

/// <summary>A font's underline style.</summary>
public enum EngineUnderline
{
    /// <summary>No underline.</summary>
    None,
    /// <summary>A single underline.</summary>
    Single,
    /// <summary>A double underline.</summary>
    Double,
    /// <summary>A single, accounting-style underline.</summary>
    SingleAccountant,
    /// <summary>A double, accounting-style underline.</summary>
    DoubleAccountant,
}

/// <summary>A page's print orientation.</summary>
public enum EnginePageOrientation
{
    /// <summary>Taller than wide.</summary>
    Portrait,
    /// <summary>Wider than tall.</summary>
    Landscape,
}

/// <summary>What a search matches against.</summary>
public enum EngineSearchIn
{
    /// <summary>The cells' values.</summary>
    Values,
    /// <summary>The cells' formulas.</summary>
    Formulas,
    /// <summary>Values and formulas both.</summary>
    Both,
}

/// <summary>Whether a chart's series run down columns or across rows of its source range.</summary>
public enum EngineSeriesBy
{
    /// <summary>Picked from the source range's shape.</summary>
    Auto,
    /// <summary>One series per column.</summary>
    Columns,
    /// <summary>One series per row.</summary>
    Rows,
}

/// <summary>A data-validation rule's kind.</summary>
public enum EngineValidationType
{
    /// <summary>A decimal number.</summary>
    Decimal,
    /// <summary>A whole number.</summary>
    WholeNumber,
    /// <summary>One of a list of values.</summary>
    List,
    /// <summary>A custom formula.</summary>
    Custom,
}
