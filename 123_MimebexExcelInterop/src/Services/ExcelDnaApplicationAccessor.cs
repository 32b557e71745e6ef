using ExcelDna.Integration;
using Microsoft.Office.Interop.Excel;

namespace Mimebex.Excel.Interop.Services;

/// <summary>
/// <see cref="IExcelApplicationAccessor"/> implementation backed by
/// <see cref="ExcelDnaUtil.Application"/>, Excel-DNA's process-wide handle to the live
/// <see cref="Application"/> COM object.
/// </summary>
public sealed class ExcelDnaApplicationAccessor : IExcelApplicationAccessor
{
    /// <inheritdoc />
    public Application? Application
        => ExcelDnaUtil.Application as Application;
}
