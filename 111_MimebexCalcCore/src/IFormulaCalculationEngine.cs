using System.Threading;

namespace Mimebex.Calc.Core;

/// <summary>
/// Stateless: each call carries everything it needs in <see cref="CalcWorkbookContext"/> and the engine
/// retains nothing between calls. The engine is read-only with respect to the supplied context — computed
/// cell values appear on the returned <see cref="CalcResult"/> and <see cref="CalcWorkbook"/>, never on the
/// caller's <see cref="CalcSheet"/> instances. Evaluation, defaulting and faults are surfaced explicitly: a
/// broken formula yields a result from the last step that succeeded, an unreferenced sheet defaults to the
/// first in context, and a missing cell or sheet becomes a <see cref="CalcFault"/> rather than an exception.
/// <see cref="Calculate(string)"/> is a convenience overload that passes <see cref="CalcWorkbookContext.Empty"/>
/// — usable when the engine carries no library functions in its own lookup.
/// </summary>
public interface IFormulaCalculationEngine : IDisposable
{
    /// <summary>
    /// Evaluates <paramref name="formula"/> against the supplied <paramref name="context"/>. Anchor
    /// resolution, unqualified-reference walk-up and sheet defaulting all use values from the context;
    /// the engine and its sheet lookups are not mutated, nor are the supplied <see cref="CalcSheet"/> instances.
    /// </summary>
    CalcResult Calculate(string formula, CalcWorkbookContext context, CancellationToken ct = default);

    /// <summary>
    /// Convenience for stateless callers — equivalent to <see cref="Calculate(string, CalcWorkbookContext, CancellationToken)"/>
    /// with <see cref="CalcWorkbookContext.Empty"/> as the context.
    /// </summary>
    CalcResult Calculate(string formula) => Calculate(formula, CalcWorkbookContext.Empty);
}
