/*
 * Provides the Excel operations for the unit converter by calling Excel late-bound, through the
 * application that the provider returns. IsExcelEditing detects cell edit mode by briefly toggling
 * Application.Interactive. ReplaceSelection narrows the selection to the used area and switches
 * calculation to manual. It then hands each contiguous area's values to a caller function and
 * writes the result back, recalculating once at the end. Every COM object obtained along the way
 * is released in finally blocks through Release.
 */
using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging;
using Mimebex.XllExpress.Extensibility.Services;

namespace Mimebex.PO.Module.UnitConverter.Services
{
    /// <summary>
    /// IUnitConverterExcelOps backed by late-bound Excel via IExcelApplicationProvider.
    /// </summary>
    public sealed class ExcelUnitConverterOps : IUnitConverterExcelOps
    {
        /// <summary>
        /// Assigned to Application.Calculation while values are written, so that Excel does not
        /// recalculate after each area.
        /// </summary>
        private const int XlCalculationManual = -4135;

        private readonly IExcelApplicationProvider _appProvider;
        private readonly ILogger<ExcelUnitConverterOps>? _logger;

        public ExcelUnitConverterOps(
            IExcelApplicationProvider appProvider,
            ILogger<ExcelUnitConverterOps>? logger = null)
        {
            _appProvider = appProvider;
            _logger = logger;
        }

        /// <summary>
        /// Returns true when the user is editing a cell in Excel.
        /// Toggling Application.Interactive throws while Excel is in edit mode.
        /// </summary>
        public bool IsExcelEditing()
        {
            dynamic? app = _appProvider.GetApplication();
            // If Excel is already non-interactive, toggling is not attempted, so that state is
            // never overwritten and the method reports not editing.
            if (app == null || app.Interactive == false) return false;

            try
            {
                app.Interactive = false;
                app.Interactive = true;
                return false;
            }
            catch (Exception ex)
            {
                _logger?.LogDebug(ex, "Excel Interactive toggle threw; treating as editing");
                return true;
            }
        }

        /// <summary>
        /// The function receives each area's values as a rows-by-columns array and returns the
        /// array to write back, or null to leave that area unchanged.
        /// </summary>
        public void ReplaceSelection(Func<object[,], object[,]> replaceFunc)
        {
            dynamic? app = _appProvider.GetApplication();
            if (app == null) return;

            dynamic? sel = app.Selection;
            if (sel == null) return;

            dynamic? target = null;
            dynamic? activeSheet = app.ActiveSheet;

            try
            {
                try
                {
                    // Restrict the selection to the used area (last used row and column).
                    var lastRow = int.Parse(app.ExecuteExcel4Macro("Get.Document(10)").ToString());
                    var lastCol = int.Parse(app.ExecuteExcel4Macro("Get.Document(12)").ToString());
                    // If the selection lies entirely outside the used area, Intersect gives null
                    // and the method returns at the null check below without writing anything.
                    target = app.Intersect(activeSheet.Range[activeSheet.Cells[1, 1], activeSheet.Cells[lastRow, lastCol]], sel);
                }
                catch (Exception ex)
                {
                    _logger?.LogDebug(ex, "Intersect with used range failed; using full selection");
                    // In this fallback, target and sel are the same object, which the final
                    // cleanup takes into account.
                    target = sel;
                }

                // Returning here still passes through the outer finally, so sel and activeSheet
                // are released.
                if (target == null) return;

                dynamic? savedCalc = app.Calculation;
                try
                {
                    app.Calculation = XlCalculationManual;
                    ReplaceAreas(target, replaceFunc);
                }
                finally
                {
                    // Restored in finally, so a throwing replaceFunc cannot leave Excel in manual
                    // calculation; the following Calculate runs one recalculation after all
                    // writes.
                    app.Calculation = savedCalc;
                    app.Calculate();
                }
            }
            finally
            {
                // When target is sel itself, it is released only once, through sel.
                if (target != null && !ReferenceEquals(target, sel))
                {
                    Release(target);
                }
                Release(sel);
                Release(activeSheet);
            }
        }

        private static void ReplaceAreas(dynamic sourceRange, Func<object[,], object[,]> replaceFunc)
        {
            // Each contiguous area is read and written on its own.
            dynamic areas = sourceRange.Areas;
            try
            {
                for (int n = 1; n <= areas.Count; n++)
                {
                    dynamic area = areas[n];
                    try
                    {
                        object[,] raw;

                        // A single cell returns a scalar Value rather than an array.
                        if ((int)area.Count > 1)
                        {
                            raw = (object[,])area.Value;
                        }
                        else
                        {
                            // Wrapping the scalar gives replaceFunc the same two-dimensional shape
                            // for a single cell as for larger areas.
                            raw = new object[,] { { area.Value } };
                        }

                        var replacement = replaceFunc(raw);
                        if (replacement == null) continue;

                        int rows = replacement.GetLength(0);
                        int cols = replacement.GetLength(1);

                        // Resizing is anchored at the area's top-left cell and follows the
                        // replacement's shape, not the area's. For example, area B2:C4 with a 5x2
                        // replacement writes B2:C6.
                        dynamic resized = area.Resize[rows, cols];
                        try
                        {
                            resized.Value = replacement;
                        }
                        finally
                        {
                            Release(resized);
                        }
                    }
                    finally
                    {
                        Release(area);
                    }
                }
            }
            finally
            {
                Release(areas);
            }
        }

        private static void Release(object? comObject)
        {
            // Non-COM values and null are skipped, so any result of a late-bound call can be
            // passed in.
            if (comObject is not null && Marshal.IsComObject(comObject))
            {
                Marshal.ReleaseComObject(comObject);
            }
        }

    }
}
