using Microsoft.Office.Interop.Excel;
using Mimebex.Excel.WorkbookEngine;

namespace Mimebex.Excel.Interop;

/// <summary>Excel's chart type for one of the engine's; the engine's values are Excel's <c>XlChartType</c> constants.</summary>
internal static class ChartTypeXl
{
    internal static XlChartType ToXl(EngineChartType type) => (XlChartType)(int)type;
}
