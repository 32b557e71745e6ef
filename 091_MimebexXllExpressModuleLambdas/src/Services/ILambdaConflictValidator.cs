using NamedRange = Mimebex.Excel.Core.NamedRange;
using ValidationResult = Mimebex.Excel.Core.ValidationResult;

namespace Mimebex.XllExpress.Module.Lambdas.Services;

/// <summary>
/// Checks a proposed set of lambdas against the active workbook and reports
/// name conflicts.
/// </summary>
public interface ILambdaConflictValidator
{
    /// <summary>
    /// Takes the proposed batch as named ranges; the result lists any name conflicts found.
    /// </summary>
    ValidationResult CheckConflicts(System.Collections.Generic.IReadOnlyList<NamedRange> lambdas);
}
