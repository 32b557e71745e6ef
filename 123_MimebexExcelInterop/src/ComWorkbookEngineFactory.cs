using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Xl = Microsoft.Office.Interop.Excel;
using Engine = Mimebex.Excel.WorkbookEngine;

namespace Mimebex.Excel.Interop;

/// <summary>
/// A COM <see cref="Engine.IWorkbookEngineFactory"/> that hands out
/// <see cref="ComWorkbookEngine"/> instances.
/// </summary>
public sealed class ComWorkbookEngineFactory : Engine.IWorkbookEngineFactory
{
    private readonly Services.IExcelApplicationAccessor _accessor;

    private readonly Mimebex.Excel.Core.IClipboardImageReader? _images;

    public ComWorkbookEngineFactory(Services.IExcelApplicationAccessor accessor)
    {
        _accessor = accessor;
        _images = new WinFormsClipboardImageReader();
    }

    /// <summary>The active workbook, whatever the host considers that to be.</summary>
    public Engine.IWorkbookEngine OpenActive() =>
        new ComWorkbookEngine(_accessor, null, _images);

    /// <summary>
    /// Names of the open workbooks that have at least one visible window.
    /// </summary>
    public IReadOnlyList<string> GetWorkbookNames()
    {
        try
        {
            // Collected eagerly inside the try so COM errors raised while enumerating are caught
            // too. Workbooks whose windows are all hidden, or that have none, are left out.
            return [.. ExcelTargets.RequireApp(_accessor).Workbooks.Cast<Xl.Workbook>()
                .Where(wb => wb.Windows.Cast<Xl.Window>().Any(w => w.Visible))
                .Select(wb => wb.Name)];
        }
        catch (COMException ex)
        {
            throw new InvalidOperationException("Excel refused listing its workbooks: " + ex.Message, ex);
        }
    }

    /// <summary>
    /// Null is rejected here because passing null to the engine means the active workbook, as
    /// OpenActive does.
    /// </summary>
    public Engine.IWorkbookEngine Open(string name) =>
        new ComWorkbookEngine(_accessor, name ?? throw new ArgumentNullException(nameof(name)), _images);
}
