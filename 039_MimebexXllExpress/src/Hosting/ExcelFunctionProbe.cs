using Microsoft.Office.Interop.Excel;
using Mimebex.Excel.Core.Compatibility;

namespace Mimebex.XllExpress.Hosting;

/// <summary>
/// Probes the Excel functions the framework relies on, for the session snapshot's
/// missing-functions field. A function whose evaluation comes back as the #NAME? error value
/// (<c>-2146826259</c>) through Application.Evaluate counts as missing.
/// </summary>
internal static class ExcelFunctionProbe
{
    /// <summary>
    /// Only this exact int counts as missing. Any other error value, or a non-int result, means
    /// Excel recognised the function, even if its arguments failed.
    /// </summary>
    private const int NameError = -2146826259;

    /// <summary>
    /// Evaluates each probe formula and returns the functions Excel doesn't know.
    /// </summary>
    /// <param name="app">The live Excel application.</param>
    public static IReadOnlyList<string> Run(Application app) =>
        RunningExcelFunctions.Probe(formula => IsNameError(app.Evaluate(formula)));

    // True when the evaluation result is the #NAME? error value.
    internal static bool IsNameError(object? result) => result is int code && code == NameError;
}
