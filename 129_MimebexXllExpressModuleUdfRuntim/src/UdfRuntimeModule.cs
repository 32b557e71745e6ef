using ExcelDna.Integration;
using ExcelDna.IntelliSense;
using ExcelDna.Registration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;
using Mimebex.ModuleExpress;
using Mimebex.Logging.Framework;
using Mimebex.XllExpress.Aspects;
using Mimebex.XllExpress.Aspects.Handlers;
using Mimebex.XllExpress.Aspects.Registration;
using Mimebex.XllExpress.Extensibility;
using Mimebex.XllExpress.Extensibility.Builders;
using Mimebex.XllExpress.Extensibility.Services;
using Mimebex.XllExpress.Extensibility.Hosting;

namespace Mimebex.XllExpress.Module.UdfRuntime;

/// <summary>
/// UDF runtime module — the single place that:
/// <list type="bullet">
///   <item>Applies the <see cref="UdfHandlers"/> per-UDF execution handler selector
///         to every collected registration.</item>
///   <item>Registers <see cref="ExcelUdfRegistrationFactory"/> as the
///         <see cref="IUdfRegistrationFactory"/> when no other factory has been registered.</item>
///   <item>Seeds the error map from <see cref="IUdfRuntimeConfiguration"/> and
///         registers an <see cref="ExcelIntegration.RegisterUnhandledExceptionHandler"/>
///         that logs the exception and returns <see cref="ExcelError.ExcelErrorValue"/>.</item>
///   <item>Iterates the shared <see cref="IUdfBuilder"/>, collects all
///         registrations, and calls <see cref="ExcelRegistration.RegisterFunctions"/>
///         once (must not be called more than once in an XLL).</item>
///   <item>Installs the IntelliSense server (unless disabled).</item>
///   <item>Emits the per-session UDF summary at OnShutdown.</item>
/// </list>
///
/// Load with LoadOrder=900 so it runs after every feature module's
/// ConfigureServices has had a chance to contribute its UDF builders.
/// </summary>
[AppModule(Id = "Mimebex.XllExpress.HostServices.UdfRuntime",
    Name = "UDF Runtime",
    LoadOrder = 900)]
public sealed class UdfRuntimeModule(IAddinContext context) : ExcelModuleBase(context)
{
    /// <inheritdoc />
    public override ModuleDescriptor Describe() => new()
    {
        Description = "Registers module-contributed UDFs with Excel-DNA, maps exceptions to Excel errors, and installs IntelliSense.",
    };

    public override void ConfigureServices(IServiceCollection services)
    {
        // Only registers the default factory when no other factory has been registered.
        services.TryAddSingleton<IUdfRegistrationFactory, ExcelUdfRegistrationFactory>();
    }

    public override void Configure(IExcelKernelBuilder builder)
    {
    }

    public override void OnInitialized(IServiceProvider serviceProvider)
    {
        // Null when the host registers no configuration; every use below falls back to defaults.
        var config = serviceProvider.GetService<IUdfRuntimeConfiguration>();

        // Seeded before UDFs are registered, so mappings are in place before any function can run.
        SeedErrorMap(config);

        // Registered before the UDFs so that failures in even the first calls are logged.
        ExcelIntegration.RegisterUnhandledExceptionHandler(HandleUnhandledException);

        RegisterUdfs(serviceProvider);

        if (config?.InstallIntelliSense ?? true)
        {
            IntelliSenseServer.Install();
            Logger.IntelliSenseInstalled();
        }
    }

    private void SeedErrorMap(IUdfRuntimeConfiguration? config)
    {
        if (config is null)
        {
            return;
        }

        // ErrorMappingHandler.ErrorMap is exposed read-only but backed by a Dictionary,
        // so entries are added into it rather than replacing it.
        foreach (var (type, value) in config.ErrorMap)
        {
            ((Dictionary<Type, object>)ErrorMappingHandler.ErrorMap)[type] = value;
        }
    }

    private void RegisterUdfs(IServiceProvider serviceProvider)
    {
        var udfBuilder = serviceProvider.GetService<IUdfBuilder>();
        // Without a builder, RegisterFunctions is never called and no UDFs reach Excel.
        if (udfBuilder is null)
        {
            Logger.LogWarning("No IUdfBuilder registered — skipping UDF registration");
            return;
        }

        var allRegistrations = new List<ExcelFunctionRegistration>();

        // A failing factory is logged but does not stop registration; whatever the list holds,
        // possibly nothing, is still registered.
        try
        {
            allRegistrations.AddRange(udfBuilder.GetAllRegistrations(serviceProvider));
            Logger.LogDebug("Collected {Count} registrations from module factories", allRegistrations.Count);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error collecting registrations from module factories");
        }

        // Attach UdfHandlers as a per-function handler selector.
        var execConfig = new FunctionExecutionConfiguration()
            .AddFunctionExecutionHandler(UdfHandlers.Selector);

        // The handler selector must wrap each registration before the single RegisterFunctions
        // call, because functions cannot be re-registered afterwards.
        var processed = FunctionExecutionRegistration.ProcessFunctionExecutionHandlers(allRegistrations, execConfig);
        ExcelRegistration.RegisterFunctions(processed);

        // Counts collected registrations, not the processed ones.
        Logger.LogInformation("Registered {Count} UDF functions", allRegistrations.Count);
    }

    /// <summary>
    /// Excel-DNA passes the exception as object; a non-Exception value becomes null and is logged
    /// without exception details.
    /// </summary>
    private object HandleUnhandledException(object exception)
    {
        try
        {
            Logger.LogError(exception as Exception, "Unhandled exception in UDF");
        }
        catch (Exception)
        {
            // Never throw from the handler.
        }

        // The cell shows #VALUE! instead of the exception propagating to Excel.
        return ExcelError.ExcelErrorValue;
    }

    public override void OnShutdown()
    {
        SessionLog.LogUdfSummary();
    }
}
