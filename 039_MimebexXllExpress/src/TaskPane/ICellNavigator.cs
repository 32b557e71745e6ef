using Microsoft.Office.Interop.Excel;

namespace Mimebex.XllExpress.TaskPane;

/// <summary>
/// Navigates the host Excel application to an A1 address (single cell or range).
/// </summary>
public interface ICellNavigator
{
    /// <summary>Select + scroll to <paramref name="address"/> in the host Excel workbook/sheet.</summary>
    void GoTo(string address);
}
