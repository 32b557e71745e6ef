namespace Mimebex.XllExpress.Aspects.Registration;

using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using ExcelDna.Registration;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

using Mimebex.Excel.Functions.Core;
using Mimebex.XllExpress.Extensibility.Builders;
using Mimebex.XllExpress.Extensibility.Services;

/// <summary>
/// Creates Excel UDF registrations using ExcelDna.Registration.
/// </summary>
/// <remarks>
/// Registrations are built from metadata: the public static methods of the library type that carry
/// an <see cref="ExcelUDF"/> attribute are found by reflection and mapped one by one.
/// </remarks>
public class ExcelUdfRegistrationFactory(ILogger<ExcelUdfRegistrationFactory>? logger = null) : IUdfRegistrationFactory
{
    private readonly ILogger<ExcelUdfRegistrationFactory>? _logger = logger;

    /// <inheritdoc/>
    /// <exception cref="System.ArgumentNullException">
    /// Thrown when <paramref name="udfLibraryType"/>, <paramref name="options"/>, or
    /// <paramref name="serviceProvider"/> is null.
    /// </exception>
    /// <exception cref="System.InvalidOperationException">
    /// Thrown when no <see cref="IProductInfo"/> is registered in the service provider.
    /// </exception>
    public IEnumerable<ExcelFunctionRegistration> CreateRegistrations(
        System.Type udfLibraryType,
        UdfRegistrationOptions options,
        System.IServiceProvider serviceProvider)
    {
        // The method is an iterator, so these checks and the IProductInfo lookup run only when
        // enumeration begins, not when the method is called.
        System.ArgumentNullException.ThrowIfNull(udfLibraryType);
        System.ArgumentNullException.ThrowIfNull(options);
        System.ArgumentNullException.ThrowIfNull(serviceProvider);

        // The host's product metadata has to be registered: there is no safe default for a
        // FunctionHelpUrlBase.
        IProductInfo productInfo = serviceProvider.GetService<IProductInfo>()
            ?? throw new System.InvalidOperationException(
                $"{nameof(IProductInfo)} must be registered to use {nameof(ExcelUdfRegistrationFactory)}; " +
                "HelpTopic URLs need a FunctionHelpUrlBase from the host.");

        // A registered product without a base URL is accepted, and the mapper then receives an
        // empty string.
        string helpUrlBase = productInfo.FunctionHelpUrlBase ?? string.Empty;

        _logger?.LogDebug(
            "Creating registrations for {Type} with prefix={Prefix}, categoryPrefix={CategoryPrefix}, hidden={Hidden}",
            udfLibraryType.Name,
            options.FunctionPrefix,
            options.CategoryPrefix,
            options.HideAllFunctions);

        ExcelUdfRegistrationMapper mapper = new(
            helpUrlBase,
            options.CategoryPrefix,
            options.FunctionPrefix,
            options.OverrideCategory,
            options.HideAllFunctions);

        // Public static methods marked with ExcelUDF.
        List<MethodInfo> exportMethods = [.. udfLibraryType
            .GetMethods(BindingFlags.Public | BindingFlags.Static)
            .Where(m => m.GetCustomAttribute<ExcelUDF>() is not null)];

        int count = 0;
        foreach (MethodInfo method in exportMethods)
        {
            ExcelUDF excelUdf = ExcelUDF.GetFromMethodInfo(method);

            // Registrations are yielded one at a time rather than collected.
            yield return mapper.CreateRegistration(excelUdf, method);
            // The count covers only the registrations the consumer has pulled.
            count++;
        }

        // Logged only when enumeration runs to the end, so a consumer that stops early never
        // reaches it.
        _logger?.LogDebug("Created {Count} UDF registrations for {TypeName}", count, udfLibraryType.Name);
    }
}
