using Microsoft.Office.Interop.Excel;

namespace Mimebex.Excel.Interop.Services;

/// <summary>Returns the running Excel <see cref="Application"/>, or <see langword="null"/> when Excel is not available.</summary>
public delegate Application? ExcelApplicationLookup();

/// <summary>Reaches the running Excel application the engine drives.</summary>
public interface IExcelApplicationAccessor
{
    /// <summary>The running Excel, or <see langword="null"/> when Excel is not available.</summary>
    Application? Application { get; }
}
