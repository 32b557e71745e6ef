namespace Mimebex.XllExpress.Extensibility.Services;

/// <summary>
/// Provides access to the Excel Application object for COM interop.
/// This service is scoped per ExcelKernel session.
/// </summary>
public interface IExcelApplicationProvider
{
    /// <summary>
    /// Gets the Excel Application COM object.
    /// In production, this will be set by the Excel Kernel during initialization.
    /// In tests, this can return null or a mock object.
    /// </summary>
    /// <returns>The Excel Application COM object, or null if not available.</returns>
    object? GetApplication();
}
