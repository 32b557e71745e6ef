/*
 * Sets or removes data validation on one or more comma-separated areas of a sheet. ValidationAreas
 * normalises each area, resolves each one separately, then returns them all as one range, so
 * setting and clearing act on every area in a single COM call. Setting deletes any existing
 * validation, adds the new rule with a stop alert and then fills in the input and error texts.
 */
using Mimebex.Excel.Core;
using Mimebex.Excel.WorkbookEngine;

namespace Mimebex.Excel.Interop;

using Excel = Microsoft.Office.Interop.Excel;

/// <content>Validation, addressing every area in the argument.</content>
public sealed partial class ComWorkbookEngine
{
    /// <inheritdoc />
    public void SetValidation(string sheet, string address, EngineValidation validation)
    {
        ArgumentNullException.ThrowIfNull(validation);
        EngineChecks.Check(validation);

        // The areas are resolved before the change, so the delete at its start runs only after
        // every area has been resolved.
        Excel.Range destination = ValidationAreas(sheet, address);

        string message = $"validating '{address}' on '{sheet}'";
        string? hint = "a formula Excel can't read, or a list over 255 characters";
        Change(() =>
        {
            // Excel's Validation.Add fails on cells that already carry validation, so the old rule
            // goes first.
            destination.Validation.Delete();
            // Any type other than these three becomes a custom (formula) validation.
            Excel.XlDVType type = validation.Type switch
            {
                EngineValidationType.Decimal => Excel.XlDVType.xlValidateDecimal,
                EngineValidationType.WholeNumber => Excel.XlDVType.xlValidateWholeNumber,
                EngineValidationType.List => Excel.XlDVType.xlValidateList,
                _ => Excel.XlDVType.xlValidateCustom,
            };
            // An absent comparison or second formula is passed as Type.Missing so Excel applies
            // its defaults.
            destination.Validation.Add(
                type,
                Excel.XlDVAlertStyle.xlValidAlertStop,
                validation.Comparison is { } comparison ? Operator(comparison) : Type.Missing,
                validation.Formula,
                validation.Formula2 ?? Type.Missing);

            Excel.Validation result = destination.Validation;
            result.IgnoreBlank = validation.AllowBlank;
            result.InputTitle = validation.InputTitle ?? "";
            result.InputMessage = validation.InputMessage ?? "";
            // The input prompt shows only when a title or a message was given; otherwise both are
            // written as empty strings.
            result.ShowInput = validation.InputTitle is not null || validation.InputMessage is not null;
            result.ErrorTitle = validation.ErrorTitle ?? "";
            result.ErrorMessage = validation.ErrorMessage ?? "";
            // The error alert is always shown, in the stop style set above, even with empty title
            // and message.
            result.ShowError = true;
        }, message, hint);
    }

    /// <inheritdoc />
    public void ClearValidation(string sheet, string address)
    {
        Excel.Range destination = ValidationAreas(sheet, address);
        Change(
            () => destination.Validation.Delete(),
            $"removing the validation of '{address}' on '{sheet}'");
    }

    /// <summary>The area a validation applies to: every comma-separated area in it, as one range, so a single
    /// call tells the caller about the one that's off the sheet instead of quietly clearing the rest.</summary>
    private Excel.Range ValidationAreas(string sheet, string address)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(address);

        Excel.Worksheet worksheet = Sheet(sheet);
        // Each area is trimmed and stripped of $ before parsing, so "$C$2" is parsed as C2; an
        // area that doesn't parse is kept exactly as given.
        List<string> areas = address.Split(',')
            .Select(area =>
                CellRange.TryParse(area.Trim().Replace("$", "", StringComparison.Ordinal), out CellRange parsed)
                    ? parsed.Normalized().ToA1()
                    : area)
            .ToList();

        foreach (string area in areas)
        {
            // Each area is resolved on its own and the result discarded, so a bad one is reported
            // by itself.
            Range(worksheet, area);
        }

        // Several areas are joined with commas into a single multi-area range.
        return areas.Count == 1
            ? Range(worksheet, areas[0])
            : worksheet.Range[string.Join(",", areas)];
    }
}
