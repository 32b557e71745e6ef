/*
 * Turns a UDF library type into Excel registrations. It collects the type's public static methods
 * marked with ExcelUDF and hands each one to a single ExcelUdfRegistrationMapper. That mapper is
 * configured from the options and from the help URL base taken from the service provider.
 */
using System.Reflection;
using ExcelDna.Registration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Mimebex.Excel.Functions.Core;
using Mimebex.XllExpress.Extensibility.Builders;
using Mimebex.XllExpress.Extensibility.Services;

namespace Mimebex.XllExpress.Aspects.Registration;

/// <summary>
/// Creates Excel function registrations for every public static method of a UDF library type
/// that carries an <see cref="ExcelUDF"/> attribute.
/// </summary>
public class UdfRegistrationFactory : IUdfRegistrationFactory
{
    private readonly ILogger<UdfRegistrationFactory> _logger;

    /// <summary>
    /// The logger is optional, and every log call uses ?. so a null logger simply skips logging.
    /// </summary>
    public UdfRegistrationFactory(ILogger<UdfRegistrationFactory> logger = null)
    {
        _logger = logger;
    }

    /// <summary>
    /// Because this is an iterator, the argument checks and all later work run only when
    /// enumeration begins.
    /// </summary>
    public IEnumerable<ExcelFunctionRegistration> CreateRegistrations(
        Type udfLibraryType,
        UdfRegistrationOptions options,
        IServiceProvider serviceProvider)
    {
        ArgumentNullException.ThrowIfNull(udfLibraryType);
        ArgumentNullException.ThrowIfNull(options);
        ArgumentNullException.ThrowIfNull(serviceProvider);

        // Falls back to a fixed help base when no IProductInfo service is registered.
        var functionHelpUrlBase = serviceProvider.GetService<IProductInfo>()?.FunctionHelpUrlBase
            ?? "https://help.example/docs/functions/";

        _logger?.LogDebug(
            "Creating registrations for {Type} with prefix={Prefix}, categoryPrefix={CategoryPrefix}, override={Override}, hidden={Hidden}",
            udfLibraryType.Name,
            options.FunctionPrefix,
            options.CategoryPrefix,
            options.OverrideCategory,
            options.HideAllFunctions);

        var mapper = new ExcelUdfRegistrationMapper(
            functionHelpUrlBase,
            options.CategoryPrefix,
            options.FunctionPrefix,
            options.OverrideCategory,
            options.HideAllFunctions);

        // Without FlattenHierarchy, static methods inherited from base types are not included.
        var udfMethods = udfLibraryType
            .GetMethods(BindingFlags.Static | BindingFlags.Public)
            .Where(m => m.GetCustomAttribute<ExcelUDF>() != null)
            .ToList();

        var count = 0;
        foreach (var method in udfMethods)
        {
            var udf = ExcelUDF.GetFromMethodInfo(method);
            // Exceptions thrown by the mapper, such as a horizontal spill on a non-vector return,
            // surface during enumeration and stop the registrations that would follow.
            yield return mapper.CreateRegistration(udf, method);
            count++;
        }

        // Runs only if the caller enumerates the whole sequence.
        _logger?.LogDebug("Created {Count} UDF registrations for {TypeName}", count, udfLibraryType.Name);
    }
}
