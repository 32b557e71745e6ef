/*
 * Checks the engine's static chart-type and Excel-name tables. Also checks the default Open and
 * GetWorkbookNames of IWorkbookEngineFactory, reached through FakeEngineFactory, which implements
 * only OpenActive.
 */
using Mimebex.Excel.WorkbookEngine;

namespace Mimebex.Tests.ExcelWorkbookEngine;

public class WorkbookEngineTests
{
    [Fact]
    public void ChartType_Of_ReadsExcelsChartTypeNumber_UnknownIsNull()
    {
        Assert.Equal(EngineChartType.XYScatter, ExcelChartTypes.Of(-4169));   // xlXYScatter
        // A number with no known chart type gives null rather than an exception.
        Assert.Null(ExcelChartTypes.Of(2));
    }

    [Fact]
    public void SeriesProblem_StockChartsNeedTheirExactSeriesCount()
    {
        Assert.Equal("a StockOHLC chart plots 4 series (open, high, low and close, in that order), and this one has 3",
            ExcelChartTypes.SeriesProblem(EngineChartType.StockOHLC, 3));
        // A StockVOHLC chart with 5 series gets no message.
        Assert.Null(ExcelChartTypes.SeriesProblem(EngineChartType.StockVOHLC, 5));
    }

    [Fact]
    public void SeriesProblem_SurfaceNeedsTwoSeries_OtherTypesTakeOne()
    {
        Assert.Equal("a SurfaceTopView chart needs at least 2 series, and this one has 1",
            ExcelChartTypes.SeriesProblem(EngineChartType.SurfaceTopView, 1));
        Assert.Null(ExcelChartTypes.SeriesProblem(EngineChartType.Surface, 2));
        Assert.Null(ExcelChartTypes.SeriesProblem(EngineChartType.LineMarkers, 1));
    }

    [Fact]
    public void ChartFamilies_PiesHaveNoAxes_BubblesAreXY()
    {
        Assert.True(ExcelChartTypes.HasNoAxes(EngineChartType.DoughnutExploded));
        Assert.False(ExcelChartTypes.HasNoAxes(EngineChartType.BarClustered));
        Assert.True(ExcelChartTypes.IsXY(EngineChartType.Bubble3DEffect));
        Assert.False(ExcelChartTypes.IsBubble(EngineChartType.XYScatterLines));
    }

    [Theory]
    [InlineData("_xlnm._FilterDatabase", true)]
    [InlineData("print_titles", true)]
    [InlineData("Rates", false)]
    public void ExcelOwnNames_PrefixAndBuiltInsIgnoringCase(string name, bool own)
        => Assert.Equal(own, ExcelOwnNames.Contains(name));

    [Fact]
    public void Factory_OpenFindsTheActiveBookIgnoringCase_OtherNamesThrow()
    {
        var (engine, _) = FakeWorkbookEngine.Create();
        IWorkbookEngineFactory factory = new FakeEngineFactory(engine);

        Assert.Equal(["Book1"], factory.GetWorkbookNames());
        // The engine's name, Book1, matches ignoring case, and Open returns that same engine.
        Assert.Same(engine, factory.Open("book1"));
        var e = Assert.Throws<EngineTargetNotFoundException>(() => factory.Open("Prices.xlsx"));
        Assert.Equal("There is no open workbook 'Prices.xlsx'. Open: Book1.", e.Message);
    }
}
