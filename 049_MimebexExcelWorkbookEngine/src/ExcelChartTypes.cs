/*
 * Static lookups that answer questions about chart types: turning a raw integer into a type,
 * picking a default style, sorting types into pie-like, XY and bubble families, and checking how
 * many series a type takes. They share no state and can be called in any order. The axis check
 * reuses the pie-like set, so changing that set changes both answers.
 */
namespace Mimebex.Excel.WorkbookEngine;

public static class ExcelChartTypes
{
    /// <summary>The member with the given value, or null when there is none.</summary>
    public static EngineChartType? Of(int excelType)
        => Enum.IsDefined(typeof(EngineChartType), excelType)
            ? (EngineChartType)excelType : null;

    // The default chart style for each type, or null where there is none.
    public static int? Style(EngineChartType type) => type switch
    {
        EngineChartType.ColumnClustered => 201,
        EngineChartType.ColumnStacked or EngineChartType.ColumnStacked100
            or EngineChartType.BarStacked
            or EngineChartType.BarStacked100 => 297,
        EngineChartType.BarClustered => 216,
        EngineChartType.Column3D or EngineChartType.ColumnClustered3D
            or EngineChartType.ColumnStacked3D
            or EngineChartType.ColumnStacked1003D
            or EngineChartType.BarClustered3D or EngineChartType.BarStacked3D
            or EngineChartType.BarStacked1003D => 286,
        EngineChartType.Line or EngineChartType.LineStacked
            or EngineChartType.LineStacked100 => 227,
        EngineChartType.LineMarkers or EngineChartType.LineMarkersStacked
            or EngineChartType.LineMarkersStacked100 => 332,
        EngineChartType.Line3D => 307,
        EngineChartType.Pie or EngineChartType.PieExploded
            or EngineChartType.Doughnut or EngineChartType.DoughnutExploded => 251,
        EngineChartType.Pie3D or EngineChartType.PieExploded3D => 262,
        EngineChartType.PieOfPie or EngineChartType.BarOfPie => 333,
        EngineChartType.XYScatter or EngineChartType.XYScatterLines
            or EngineChartType.XYScatterLinesNoMarkers
            or EngineChartType.XYScatterSmooth
            or EngineChartType.XYScatterSmoothNoMarkers => 240,
        EngineChartType.Area or EngineChartType.AreaStacked
            or EngineChartType.AreaStacked100 or EngineChartType.Area3D
            or EngineChartType.AreaStacked3D
            or EngineChartType.AreaStacked1003D => 276,
        EngineChartType.Radar or EngineChartType.RadarMarkers
            or EngineChartType.RadarFilled => 317,
        EngineChartType.Bubble or EngineChartType.Bubble3DEffect => 269,
        _ => null,
    };

    /// <summary>
    /// True for the eight pie, pie-of-pie, bar-of-pie and doughnut types; HasNoAxes returns the
    /// same answer, so adding a type here also gives it no axes.
    /// </summary>
    public static bool LegendForOneSeries(EngineChartType type) => type is
        EngineChartType.Pie or EngineChartType.Pie3D
        or EngineChartType.PieExploded or EngineChartType.PieExploded3D
        or EngineChartType.PieOfPie or EngineChartType.BarOfPie
        or EngineChartType.Doughnut or EngineChartType.DoughnutExploded;

    // A pie has nowhere for an axis to go, so it is given none.
    public static bool HasNoAxes(EngineChartType type) => LegendForOneSeries(type);

    /// <summary>
    /// The five scatter forms and both bubble types count as XY, so every type that IsBubble
    /// accepts also passes here.
    /// </summary>
    public static bool IsXY(EngineChartType type) => type is
        EngineChartType.XYScatter or EngineChartType.XYScatterLines
        or EngineChartType.XYScatterLinesNoMarkers
        or EngineChartType.XYScatterSmooth
        or EngineChartType.XYScatterSmoothNoMarkers
        or EngineChartType.Bubble or EngineChartType.Bubble3DEffect;

    public static bool IsBubble(EngineChartType type)
        => type is EngineChartType.Bubble or EngineChartType.Bubble3DEffect;

    /// <summary>
    /// The complaint to give when the type does not accept the given number
    /// of series, or null when there is no problem.
    /// </summary>
    public static string? SeriesProblem(EngineChartType type, int series)
    {
        (int required, string? order) = type switch
        {
            EngineChartType.StockVHLC => (4, "volume, high, low and close"),
            EngineChartType.StockHLC => (3, "high, low and close"),
            EngineChartType.StockOHLC => (4, "open, high, low and close"),
            EngineChartType.StockVOHLC => (5, "volume, open, high, low and close"),
            _ => (0, null),
        };

        // Stock types need exactly their count: StockHLC with 4 series gives "a StockHLC chart
        // plots 3 series (high, low and close, in that order), and this one has 4". Every other
        // type gets a null order and skips this check.
        if (order is not null && series != required)
            return $"a {type} chart plots {required} series ({order}, in that order)"
                + $", and this one has {series}";

        // The is-pattern binds before &&, so this rejects any of the four surface types with fewer
        // than 2 series; Surface with 1 gives "a Surface chart needs at least 2 series, and this
        // one has 1".
        if (type is EngineChartType.Surface or EngineChartType.SurfaceWireframe
                 or EngineChartType.SurfaceTopView
                 or EngineChartType.SurfaceTopViewWireframe && series < 2)
            return $"a {type} chart needs at least 2 series, and this one has {series}";

        // Reached by every type outside the stock and surface groups whatever the count, including
        // zero or negative counts, and by stock or surface types whose count passes.
        return null;
    }
}
