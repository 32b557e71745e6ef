using Mimebex.Excel.Core.Snapshots;

namespace Mimebex.XllExpress.Module.Lambdas.ViewModels;

/// <summary>
/// The display form of a lambda entry's formula: the stored file prefixes ("_xlfn.", "_xlpm.")
/// removed and exactly one leading '=', as the lambda document's Lambdas table shows it.
/// </summary>
internal static class FormulaFormatter
{
    public static string Format(string refersTo) =>
        "=" + ExcelFormulaPrefixes.Strip(refersTo).TrimStart('=');
}
