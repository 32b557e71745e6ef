using System.Linq;

using Microsoft.Office.Interop.Excel;

using NamedRange = Mimebex.Excel.Core.NamedRange;
using ValidationResult = Mimebex.Excel.Core.ValidationResult;

namespace Mimebex.XllExpress.Module.Lambdas.Services;
using Mimebex.XllExpress.Extensibility.Services;

/// <summary>
/// Validates a batch of lambdas against existing workbook-scoped names.
/// Delegates the decision tree to
/// <see cref="Mimebex.Excel.Core.LambdaInsertCollision"/> so the rules stay in one place.
/// </summary>
public sealed class LambdaConflictValidator : ILambdaConflictValidator
{
    private readonly IExcelApplicationProvider _appProvider;

    public LambdaConflictValidator(IExcelApplicationProvider appProvider) => _appProvider = appProvider;

    public ValidationResult CheckConflicts(System.Collections.Generic.IReadOnlyList<NamedRange> lambdas)
    {
        // With no Excel application or no active workbook there are no names to clash with, so the
        // batch passes.
        var app = _appProvider.GetApplication() as Microsoft.Office.Interop.Excel.Application;
        var workbook = app?.ActiveWorkbook;
        if (workbook is null)
        {
            return ValidationResult.Success;
        }

        // Keyed case-insensitively, as Excel treats names; the indexer overwrites a repeated name
        // instead of throwing.
        var existing = new System.Collections.Generic.Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase);
        foreach (Microsoft.Office.Interop.Excel.Name n in workbook.Names)
        {
            // A null RefersTo is stored as an empty string.
            existing[n.Name] = n.RefersTo?.ToString() ?? "";
        }

        var decisions = Mimebex.Excel.Core.LambdaInsertCollision.Evaluate(lambdas, existing);

        // Only DifferentFormula decisions (a name already defined with another formula) become errors.
        var errors = decisions
            .Where(d => d.Kind == Mimebex.Excel.Core.LambdaInsertCollision.Kind.DifferentFormula)
            .Select(d => Mimebex.Excel.Core.ValidationError.NameConflict(d.Name, d.ExistingFormula, d.ProposedFormula))
            .ToList();

        return errors.Count > 0 ? ValidationResult.WithErrors(errors) : ValidationResult.Success;
    }
}
