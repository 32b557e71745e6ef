using ExcelDna.Integration;
using Microsoft.Extensions.Logging;
using System;
using System.Runtime.InteropServices;
using Mimebex.Excel.Core;

namespace Mimebex.XllExpress.Services;

/// <summary>
/// Excel-DNA implementation of <see cref="ICellWriter"/>. Writes cell values,
/// formulas, and ranges to the active worksheet cell via the Excel COM
/// interop, queued onto the Excel main thread via
/// <see cref="ExcelAsyncUtil.QueueAsMacro"/>.
/// </summary>
public sealed class ExcelDnaService : ICellWriter
{
    private readonly ILogger<ExcelDnaService> _logger;

    public ExcelDnaService(ILogger<ExcelDnaService> logger) => _logger = logger;

    /// <summary>
    /// Writes a single string to the active cell. Failures are logged and
    /// swallowed so a COM error never propagates out of the queued macro.
    /// </summary>
    public void InsertValue(string value)
    {
        // The write runs later on Excel's main thread, so this method returns before the value
        // lands. Callers never see a result or an exception.
        ExcelAsyncUtil.QueueAsMacro(() =>
        {
            try
            {
                dynamic app = ExcelDnaUtil.Application;
                if (app is null)
                {
                    return;
                }

                dynamic? activeCell = app.ActiveCell;
                // With no active cell, nothing is written and nothing is logged.
                if (activeCell is null)
                {
                    return;
                }

                try
                {
                    activeCell.Value = value;
                }
                finally
                {
                    // Releases the interop reference now, without waiting for garbage collection.
                    // It runs even when the assignment throws.
                    Marshal.ReleaseComObject(activeCell);
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Failed to insert value into active cell");
            }
        });
    }

    /// <summary>
    /// Writes an Excel formula to the active cell. When
    /// <paramref name="openArgumentsDialog"/> is true, also pops the
    /// function arguments dialog so the user can fill in arguments.
    /// </summary>
    public void InsertFormula(string formula, bool openArgumentsDialog = false)
    {
        ExcelAsyncUtil.QueueAsMacro(() =>
        {
            try
            {
                dynamic app = ExcelDnaUtil.Application;
                if (app is null)
                {
                    return;
                }

                dynamic? activeCell = app.ActiveCell;
                if (activeCell is null)
                {
                    return;
                }

                dynamic? commandBars = null;
                dynamic? control = null;
                try
                {
                    // Formula2 takes the formula with dynamic-array semantics, so results may
                    // spill.
                    activeCell.Formula2 = formula;

                    if (openArgumentsDialog)
                    {
                        commandBars = app.CommandBars;
                        if (commandBars is not null)
                        {
                            const int formulaArgumentsControlId = 385;
                            // A null result only skips the dialog. The formula stays written.
                            control = commandBars.FindControl(Id: formulaArgumentsControlId);
                            if (control is not null)
                            {
                                control.Execute();
                            }
                        }
                    }
                }
                finally
                {
                    // References are released innermost first. activeCell goes last because it is
                    // always non-null here.
                    if (control is not null)
                    {
                        Marshal.ReleaseComObject(control);
                    }

                    if (commandBars is not null)
                    {
                        Marshal.ReleaseComObject(commandBars);
                    }

                    Marshal.ReleaseComObject(activeCell);
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Failed to insert formula into active cell");
            }
        });
    }

    /// <summary>
    /// Writes a 2D array of values into a range starting at the active
    /// cell, resizing the destination to match the source shape.
    /// </summary>
    public void InsertRange(object[,] values)
    {
        ExcelAsyncUtil.QueueAsMacro(() =>
        {
            try
            {
                dynamic app = ExcelDnaUtil.Application;
                if (app is null)
                {
                    return;
                }

                dynamic? activeCell = app.ActiveCell;
                if (activeCell is null)
                {
                    return;
                }

                dynamic? destination = null;
                try
                {
                    // The array is read when the macro runs, not when InsertRange is called, so
                    // caller edits made before then are written. A null array throws here. The
                    // finally still releases the cell, and the catch logs the failure.
                    int rows = values.GetLength(0);
                    int cols = values.GetLength(1);

                    // For example, active cell B2 with a 3x2 array gives B2:C4. A zero-length
                    // dimension makes Resize fail, and that failure is logged.
                    destination = activeCell.Resize[rows, cols];
                    destination.Value = values;
                }
                finally
                {
                    if (destination is not null)
                    {
                        Marshal.ReleaseComObject(destination);
                    }

                    Marshal.ReleaseComObject(activeCell);
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Failed to insert range at active cell");
            }
        });
    }
}
