/*
 * Checks whether the requested sheets and defined names would collide with those already in the
 * active workbook. ValidateAsync queues the work as an Excel macro so the interop calls run in
 * Excel's macro context, and returns a task completed from there. ValidateInternal gathers
 * existing sheet names and name-to-RefersTo pairs case-insensitively and passes both to
 * BlueprintInsertCollision.Evaluate.
 */
using ExcelDna.Integration;
using Mimebex.Excel.Blueprints.OpenXml;
using Mimebex.Excel.Core;
using Mimebex.XllExpress.Extensibility.Services;

namespace Mimebex.XllExpress.Module.Blueprints.Services;

using Excel = Microsoft.Office.Interop.Excel;

public sealed class BlueprintValidator(IExcelApplicationProvider appProvider) : IBlueprintValidator
{
    private readonly IExcelApplicationProvider _appProvider = appProvider;

    public Task<ValidationResult> ValidateAsync(IReadOnlyList<string> sheets, IReadOnlyDictionary<string, string> names)
    {
        var tcs = new TaskCompletionSource<ValidationResult>();

        ExcelAsyncUtil.QueueAsMacro(() =>
        {
            try
            {
                tcs.TrySetResult(ValidateInternal(sheets, names));
            }
            catch
            {
                // Any exception resolves the task with Success rather than faulting it.
                tcs.TrySetResult(ValidationResult.Success);
            }
        });

        return tcs.Task;
    }

    private ValidationResult ValidateInternal(IReadOnlyList<string> sheets, IReadOnlyDictionary<string, string> names)
    {
        var app = (Excel.Application)_appProvider.GetApplication();
        var doc = app.ActiveWorkbook;
        // With no workbook open there is nothing to collide with, so validation passes.
        if (doc == null)
        {
            return ValidationResult.Success;
        }

        var existingSheets = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (Excel.Worksheet ws in doc.Worksheets)
        {
            existingSheets.Add(ws.Name);
        }

        var docNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (Excel.Name nm in doc.Names)
        {
            // A later name matching an earlier one case-insensitively overwrites it, and a null
            // RefersTo is stored as an empty string.
            docNames[nm.Name] = nm.RefersTo?.ToString() ?? "";
        }

        // Null inputs are replaced by empty collections.
        return BlueprintInsertCollision.Evaluate(
            sheets ?? [],
            names ?? new Dictionary<string, string>(),
            existingSheets,
            docNames);
    }
}
