using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ExcelDna.Integration;
using Microsoft.Extensions.Logging;
using Mimebex.Excel.Core;
using Mimebex.XllExpress.Extensibility.Services;

namespace Mimebex.XllExpress.Services;

/// <summary>
/// Checks whether a proposed report snippet's cells are free, relative to the active cell.
/// Excel COM is main-thread-only, so the read is queued as an Excel macro and the result is
/// awaited off the background goal thread. Any failure degrades to allowing the insert rather
/// than blocking it.
/// </summary>
public sealed class ExcelSnippetValidator : ISnippetValidator
{
    private readonly IExcelApplicationProvider _appProvider;
    private readonly ILogger<ExcelSnippetValidator> _logger;

    public ExcelSnippetValidator(IExcelApplicationProvider appProvider, ILogger<ExcelSnippetValidator> logger)
    {
        _appProvider = appProvider;
        _logger = logger;
    }

    public Task<ValidationResult> ValidateAsync(string snippetMarkdown)
    {
        var cells = SnippetGrid.Parse(snippetMarkdown).PositionedCells();
        if (cells.Count == 0)
        {
            return Task.FromResult(ValidationResult.Success);
        }

        // Continuations run asynchronously so code awaiting the task does not resume inline inside
        // the Excel macro.
        var tcs = new TaskCompletionSource<ValidationResult>(TaskCreationOptions.RunContinuationsAsynchronously);

        // Excel COM objects may only be touched on Excel's main thread, so the read is queued
        // there and the caller awaits the task.
        ExcelAsyncUtil.QueueAsMacro(() =>
        {
            try
            {
                tcs.TrySetResult(Validate(cells));
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Could not validate snippet target cells; allowing the insert to proceed");
                // Failures complete the task with success instead of faulting it, so the insert is
                // not blocked.
                tcs.TrySetResult(ValidationResult.Success);
            }
        });

        return tcs.Task;
    }

    private ValidationResult Validate(IReadOnlyList<ProposedCell> cells)
    {
        dynamic excelApp = _appProvider.GetApplication();
        if (excelApp == null)
        {
            return ValidationResult.Success;
        }

        dynamic? activeCell = excelApp.ActiveCell;
        if (activeCell == null)
        {
            return ValidationResult.Success;
        }

        try
        {
            // Offsets are relative to the active cell, where the snippet would be inserted.
            return CellOccupancy.Evaluate(cells, (rowOffset, columnOffset) =>
            {
                dynamic cell = activeCell.Offset[rowOffset, columnOffset];

                try
                {
                    // A formula cell is judged by its formula text, so one that evaluates to an
                    // empty string still counts as occupied.
                    object? content = (bool)cell.HasFormula ? cell.Formula : cell.Value;
                    var text = content?.ToString();
                    if (string.IsNullOrEmpty(text))
                    {
                        return null;
                    }

                    return new OccupiedCell((string)cell.Address, Truncate(text));
                }
                catch
                {
                    return null; // Cannot read this cell; do not report it as occupied.
                }
                finally
                {
                    // Each offset cell's COM reference is released even when reading it fails.
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(cell);
                }
            });
        }
        finally
        {
            System.Runtime.InteropServices.Marshal.ReleaseComObject(activeCell);
        }
    }

    /// <summary>
    /// Keeps at most 100 characters: a 150-character value becomes its first 97 plus "...".
    /// </summary>
    private static string Truncate(string value) =>
        value.Length <= 100 ? value : value[..97] + "...";
}
