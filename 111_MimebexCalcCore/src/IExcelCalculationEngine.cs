using System.Threading;

namespace Mimebex.Calc.Core;

/// <summary>
/// Stateless recalculation of a full workbook context. Unlike the formula engine, this method returns a
/// <see cref="CalcWorkbook"/> (with computed values) rather than mutating the input — values defined by the
/// supplied <see cref="CalcSheet"/>s are inputs only, and outputs carry the computed cell maps.
/// </summary>
public interface IExcelCalculationEngine : IDisposable
{
    /// <summary>
    /// Recalculates the supplied <paramref name="context"/> and returns a new <see cref="CalcWorkbook"/>.
    /// The input context's <see cref="CalcSheet"/> instances are never mutated.
    /// </summary>
    CalcWorkbook Recalculate(CalcWorkbookContext context, CancellationToken ct = default);
}
