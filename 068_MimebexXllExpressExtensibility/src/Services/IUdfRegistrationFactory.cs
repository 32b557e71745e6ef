using ExcelDna.Registration;

using Mimebex.XllExpress.Extensibility.Builders;

namespace Mimebex.XllExpress.Extensibility.Services;

/// <summary>
/// Factory for creating UDF registrations from UDF library types.
/// Wraps the ExcelDna.Registration.VisualBasic.RegistrationFactory functionality.
/// </summary>
public interface IUdfRegistrationFactory
{
    /// <summary>
    /// Creates UDF registrations for a UDF library type with the specified options.
    /// </summary>
    /// <param name="udfLibraryType">The UDF library type to process.</param>
    /// <param name="options">Registration options (prefix, category, etc.).</param>
    /// <param name="serviceProvider">The service provider (may be needed for library initialization).</param>
    /// <returns>Enumerable of function registrations.</returns>
    IEnumerable<ExcelFunctionRegistration> CreateRegistrations(
        Type udfLibraryType,
        UdfRegistrationOptions options,
        IServiceProvider serviceProvider );
}
