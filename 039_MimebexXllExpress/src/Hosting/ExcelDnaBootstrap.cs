using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using CommunityToolkit.Mvvm.Messaging;
using ExcelDna.Integration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Office.Interop.Excel;
using Mimebex.Excel.Core;
using Mimebex.Excel.Core.Compatibility;
using Mimebex.Logging.Framework;
using Mimebex.ModuleExpress;
using Mimebex.XllExpress.Actipro;
using Mimebex.XllExpress.Dialogs;
using Mimebex.XllExpress.Dialogs.Views;
using Mimebex.XllExpress.Extensibility;
using Mimebex.XllExpress.Extensibility.Builders;
using Mimebex.XllExpress.Extensibility.Contracts;
using Mimebex.XllExpress.Extensibility.Hosting;
using Mimebex.XllExpress.Extensibility.Messages;
using Mimebex.XllExpress.Extensibility.Services;
using Mimebex.XllExpress.Services;
using Mimebex.XllExpress.Services.ExcelDna;
using Mimebex.XllExpress.TaskPane;

namespace Mimebex.XllExpress.Hosting;

/// <summary>
/// Generic base class for Excel-DNA add-in bootstraps using ModuleExpress.
/// Host-specific subclasses plug in:
/// - <see cref="ProductName"/> and <see cref="ProductVersion"/>;
/// - <see cref="GetModuleTypes"/> — the host's module list;
/// - <see cref="ConfigureServices"/> — optional extra service registration.
/// </summary>
public abstract class ExcelDnaBootstrap : IExcelAddIn
{
    /// <summary>
    /// This is static so that the static PerformCleanup can reach the module manager and the
    /// intermediate provider of the instance that opened.
    /// </summary>
    private static ExcelDnaBootstrap? _current;
    private ILogger? _logger;
    private ModuleManager? _moduleManager;
    private ServiceProvider? _intermediateProvider;

    // One-shot guard: cleanup may be triggered by AutoClose and by ProcessExit, but the
    // shutdown sequence runs only once. Interlocked because both paths can race.
    private static int _cleanupPerformed;

    // Excel always brings the Windows desktop runtime. A host without it (the console host on
    // Linux) starts the add-in without task panes, dialogs and message boxes, whose types
    // cannot be loaded there.
    private static readonly bool DesktopUiAvailable =
        Type.GetType("System.Windows.Forms.UserControl, System.Windows.Forms", throwOnError: false) is not null;

    #region Protected Members

    /// <summary>
    /// Gets the product display name (e.g., "MyAddIn"), used in the fatal-error dialog.
    /// </summary>
    protected abstract string ProductName { get; }

    /// <summary>
    /// Gets the product version, logged when the add-in opens.
    /// </summary>
    protected abstract Version ProductVersion { get; }

    /// <summary>
    /// Gets the module types of this host, registered with the module manager at startup.
    /// </summary>
    /// <returns>Enumerable of the host's module types.</returns>
    public abstract IEnumerable<Type> GetModuleTypes();

    /// <summary>
    /// Override to add host-specific services to the DI container.
    /// </summary>
    /// <param name="services"></param>
    protected virtual void ConfigureServices(IServiceCollection services)
    {
        // Default implementation: no additional services.
    }

    /// <summary>
    /// Hook called before module registration and initialization.
    /// </summary>
    protected virtual void OnBeforeModulesInitialized()
    {
        // Default implementation: no action.
    }

    /// <summary>
    /// Hook called after all modules have been initialized.
    /// </summary>
    protected virtual void OnAfterModulesInitialized()
    {
        // Default implementation: no action.
    }

    /// <summary>
    /// Override to change the shutdown budget passed to the module manager (default 5s).
    /// </summary>
    protected virtual TimeSpan ShutdownBudget => TimeSpan.FromSeconds(5);

    /// <summary>
    /// The error policy applied by the module manager (default <see cref="ModuleErrorPolicy.ContinueAndCollect"/>).
    /// A load with errors is passed to <see cref="OnModuleLoadPartialFailure"/>.
    /// </summary>
    protected virtual ModuleErrorPolicy ErrorPolicy => ModuleErrorPolicy.ContinueAndCollect;

    /// <summary>
    /// Hook called after a module load that reported one or more errors. The default
    /// implementation logs a warning for each failure.
    /// </summary>
    /// <param name="result">The load result, carrying the per-module errors.</param>
    protected virtual void OnModuleLoadPartialFailure(ModuleLoadResult result)
    {
        foreach (var error in result.Errors)
        {
            _logger?.LogWarning(error.Exception,
                "Module failed to load during {Phase}. ModuleId: {ModuleId}. {ErrorMessage}",
                error.Phase, error.ModuleId, error.Exception.Message);
        }
    }

    #endregion

    #region IExcelAddIn

    /// <summary>
    /// Called by Excel when the add-in is loaded.
    /// </summary>
    public void AutoOpen()
    {
        var stopwatch = Stopwatch.StartNew();

        try
        {
            // Resolve native DLLs from the XLL directory before anything else is loaded.
            NativeAssetResolver.Install(() => Mimebex.XllExpress.Services.XllPathHelper.XllDirectory);

            // Build the DI services via the ModuleExpress build pipeline.
            var (context, moduleManager) = BuildServices();
            var services = context.Services;
            AddinContext.Current = context;
            _moduleManager = moduleManager;
            // Once both this and AddinContext.Current are set, cleanup treats the add-in as
            // opened, even if a later step here fails.
            _current = this;
            _logger = context.CreateLogger(GetType());
            _logger.AddInOpening(ProductVersion.ToString(3));

            // Initialize the Actipro runtime before any module builds its UI.
            ActiproBootstrap.Initialize();

            // Probe the Excel functions the framework relies on before module initialization,
            // so the session snapshot can report the missing ones.
            IReadOnlyList<string> missingFunctions;
            if (ExcelDnaUtil.Application is Application startupApp)
            {
                missingFunctions = ExcelFunctionProbe.Run(startupApp);
            }
            else
            {
                // No Excel application object available: nothing to probe.
                missingFunctions = Array.Empty<string>();
            }

            // Lifecycle: the host's pre-init hook, the modules' contribution pass, task-pane
            // configuration, module initialization, the partial-failure hook, the host's
            // post-init hook, and finally the add-in-loaded broadcast on the messenger.
            OnBeforeModulesInitialized();
            // Modules are resolved from the final provider in both passes, so they are constructed
            // before moduleManager.Initialize runs.
            RunContributionPass(services);
            if (DesktopUiAvailable)
                ConfigureTaskPanes(services);

            var loadResult = moduleManager.Initialize(services);
            if (!loadResult.Success)
                OnModuleLoadPartialFailure(loadResult);

            OnAfterModulesInitialized();

            var messenger = context.Messenger;
            messenger?.Send(new AddinLoadedMessage());

            // Register ProcessExit handler for cleanup when Excel terminates the process.
            AppDomain.CurrentDomain.ProcessExit += OnProcessExit;

            // The measured time runs from the native resolver install through the loaded
            // broadcast. It excludes the session snapshot read.
            stopwatch.Stop();
            _logger.AddInOpened(stopwatch.ElapsedMilliseconds);

            // Log the Excel session snapshot.
            if (ExcelDnaUtil.Application is Application excelApp)
            {
                context.CreateLogger(GetType()).AddInSessionStarted(
                    ExcelSessionReader.Read(excelApp, missingFunctions));
            }
        }
        catch (Exception ex)
        {
            // The exception is not rethrown, so AutoOpen returns normally after the dialog.
            HandleFatalError(ex);
        }
    }

    /// <summary>
    /// Called by Excel when the add-in is unloaded.
    /// </summary>
    public void AutoClose() => PerformCleanup("AutoClose");

    #endregion

    #region DI contribution registration

    /// <summary>
    /// Registers the contribution builders as singletons. Most builders are registered against
    /// both their concrete type and their interface; the UDF builder only by its interface,
    /// the metadata provider only by its interface and the task-pane builder only by its
    /// concrete type. The task-pane manager is registered as well.
    /// </summary>
    public static void RegisterContributionBuilders(
        IServiceCollection services,
        UdfBuilder udfBuilder,
        RibbonBuilder ribbonBuilder,
        ContextMenuBuilder contextMenuBuilder,
        SettingsPanelBuilder settingsBuilder,
        McpToolBuilder mcpToolBuilder,
        RibbonItemMetadataProvider metadataProvider,
        TaskPaneBuilder taskPaneBuilder)
    {
        // AddinContext construction resolves the metadata provider through this interface.
        services.AddSingleton<IRibbonItemMetadataProvider>(metadataProvider);

        // The UDF builder is registered by interface only, so resolving the concrete UdfBuilder
        // from the container fails.
        services.AddSingleton<IUdfBuilder>(udfBuilder);
        services.AddSingleton(ribbonBuilder);
        services.AddSingleton<IRibbonBuilder>(ribbonBuilder);
        services.AddSingleton(contextMenuBuilder);
        services.AddSingleton<IContextMenuBuilder>(contextMenuBuilder);
        services.AddSingleton(settingsBuilder);
        services.AddSingleton<ISettingsPanelBuilder>(settingsBuilder);
        services.AddSingleton(mcpToolBuilder);
        services.AddSingleton<IMcpToolBuilder>(mcpToolBuilder);
        // The task-pane builder is registered by concrete type only, and ConfigureTaskPanes
        // resolves it that way. It is null where the desktop runtime is absent.
        if (taskPaneBuilder is not null)
            services.AddSingleton(taskPaneBuilder);

        services.AddSingleton<ModuleTaskPaneManager>();
    }

    #endregion

    #region Service Construction (ModuleExpress Integration)

    private (IWindowsAddinContext Context, ModuleManager ModuleManager) BuildServices()
    {
        var services = new ServiceCollection();

        // Register the messenger and the contribution builders.
        services.AddSingleton<CommunityToolkit.Mvvm.Messaging.IMessenger>(WeakReferenceMessenger.Default);
        // The builders are created here rather than by the container. Because they are registered
        // as instances, the intermediate and final providers hand out the same builder objects.
        RegisterContributionBuilders(
            services,
            new UdfBuilder((ILogger<UdfBuilder>?)null),
            new RibbonBuilder(null),
            new ContextMenuBuilder(null!),
            new SettingsPanelBuilder(null!),
            new McpToolBuilder(),
            new RibbonItemMetadataProvider(),
            DesktopUiAvailable ? new TaskPaneBuilder(null!) : null!);

        services.AddLogging(builder => builder.AddDebug());
        services.AddSingleton<ICellWriter, ExcelDnaService>();
        services.AddSingleton<ICellReader, ExcelDnaRangeReader>();

        // Snippet insertion and validation services.
        services.AddSingleton<ISnippetInserter, ExcelSnippetInserter>();
        services.AddSingleton<ISnippetValidator, ExcelSnippetValidator>();

        // The dialog service bound to the Excel host.
        services.AddDialogService<ExcelDialogService>();

        if (DesktopUiAvailable)
            RegisterDialogs(services);

        // The AddinContext is constructed later, once the intermediate provider exists;
        // the registrations below resolve it lazily through this holder.
        var contextHolder = new StrongBox<AddinContext?>(null);
        // The factory throws until contextHolder.Value is set below. Anything resolved from the
        // intermediate provider before then that depends on IWindowsAddinContext or IAddinContext
        // fails, including anything resolved during Validate or while looking up the feature gate.
        services.AddSingleton<IWindowsAddinContext>(_ =>
            contextHolder.Value ?? throw new InvalidOperationException("AddinContext requested before construction."));
        services.AddSingleton<IAddinContext>(sp => sp.GetRequiredService<IWindowsAddinContext>());

        // Let the host configure additional services before the intermediate provider is built.
        ConfigureServices(services);

        // Build the intermediate ServiceProvider; it supplies the services needed to
        // construct the module manager and the AddinContext.
        var intermediateProvider = services.BuildServiceProvider();

        var moduleManager = new ModuleExpress.ModuleManager(
            intermediateProvider.GetRequiredService<ILoggerFactory>().CreateLogger<ModuleManager>())
        {
            ErrorPolicy = ErrorPolicy
        };

        // Wire the optional feature gate when the host registered one.
        var featureGate = intermediateProvider.GetService<Mimebex.Features.IModuleFeatureGate>();
        // GetService returns null when no gate is registered, so the gate is optional.
        if (featureGate is not null)
        {
            moduleManager.SetFeatureGate(featureGate);
        }

        // Register all modules explicitly.
        foreach (var moduleType in GetModuleTypes())
        {
            // Registration follows GetModuleTypes order; load order only affects the contribution
            // pass.
            moduleManager.RegisterModule(moduleType);
        }

        // Validate all module registrations.
        moduleManager.Validate();

        // Make the module manager itself resolvable from the container.
        services.AddSingleton(moduleManager);

        // Construct the AddinContext; from now on the factory registrations above resolve it.
        contextHolder.Value = new AddinContext(
            intermediateProvider,
            intermediateProvider.GetRequiredService<CommunityToolkit.Mvvm.Messaging.IMessenger>(),
            intermediateProvider.GetRequiredService<IRibbonItemMetadataProvider>(),
            moduleManager,
            intermediateProvider.GetRequiredService<ILoggerFactory>());

        // Register and configure the module types in the service collection.
        moduleManager.CreateAndConfigure(services, intermediateProvider);

        // Keep the intermediate provider so it can be disposed during cleanup.
        _intermediateProvider = intermediateProvider;

        // Build the final provider, which includes the module registrations.
        var provider = services.BuildServiceProvider();

        // Until this point the context's Services is the intermediate provider, including during
        // CreateAndConfigure. Both providers return this same AddinContext through the shared
        // holder.
        contextHolder.Value!.Services = provider;
        return (contextHolder.Value, moduleManager);
    }

    private static void RegisterDialogs(IServiceCollection services)
    {
        // Register standard dialogs.
        services.AddStandardDialogs();

        // Register the validation errors dialog by its key.
        services.RegisterDialog<ValidationErrorsView, ValidationErrorsDialogViewModel>(
            "ValidationErrors");
    }

    #endregion

    #region Cleanup and Resource Management

    /// <summary>
    /// Performs cleanup of resources: module shutdown, DI containers, and Serilog disposal.
    /// Uses a static guard to ensure cleanup runs only once even if triggered by multiple events.
    /// This method can be called from either AutoClose (normal) or ProcessExit (host termination).
    /// </summary>
    public static void PerformCleanup(string caller = "Unknown")
    {
        // Use Interlocked.CompareExchange to ensure cleanup runs only once
        if (Interlocked.CompareExchange(ref _cleanupPerformed, 1, 0) != 0)
        {
            return; // Cleanup already performed.
        }

        // If any step throws, the remaining steps are skipped. For example, a failing module
        // shutdown leaves both providers and the Serilog handle undisposed, and no retry happens.
        try
        {
            // Nothing to clean up if the add-in never finished opening.
            var context = AddinContext.Current;
            var bootstrap = _current;
            // If AutoOpen failed before both were set, this returns. The guard is already set, so
            // a later AutoClose or ProcessExit call also does nothing.
            if (context is null || bootstrap is null)
            {
                return;
            }

            var logger = context.CreateLogger(typeof(ExcelDnaBootstrap));
            logger.AddInClosing();
            logger.LogDebug("Cleanup initiated via {Caller}", caller);

            // ModuleExpress shutdown within the shutdown budget.
            bootstrap._moduleManager?
                .ShutdownAsync(bootstrap.ShutdownBudget)
                .GetAwaiter().GetResult();

            // This is written before the providers are disposed, while their logger factories
            // still exist.
            logger.AddInClosed();

            // The service provider is disposed only if it is disposable.
            IDisposable? lifetime = context.Services.GetService(typeof(Mimebex.Logging.Serilog.SerilogLifetimeHandle)) as IDisposable;
            // The Serilog handle above is resolved before the provider is disposed, because
            // resolving from a disposed provider throws. It is then disposed only after both
            // providers.
            IDisposable? disposable = context.Services as IDisposable;

            if (disposable is not null)
            {
                // Dispose the service provider (calls Dispose on all registered disposables).
                disposable.Dispose();
            }

            // The intermediate provider is a separate container with its own singletons, such as
            // the ILoggerFactory behind the module manager's logger. Disposing the final provider
            // does not release it.
            bootstrap._intermediateProvider?.Dispose();

            // Dispose SerilogLifetimeHandle last so the closing entries are still written.
            lifetime?.Dispose();

            AddinContext.Reset();
        }
        catch (Exception)
        {
            // Cleanup is best-effort — swallow exceptions to avoid crashing Excel unload.
        }
    }

    /// <summary>
    /// Handles process exit (e.g., Task Manager kill, Excel crash).
    /// Calls PerformCleanup to ensure resources are released if AutoClose wasn't called.
    /// </summary>
    private void OnProcessExit(object? sender, EventArgs e)
    {
        // ProcessExit can fire on another thread while AutoClose is running; the guard in
        // PerformCleanup keeps the sequence to one run.
        PerformCleanup("ProcessExit");
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Runs each module's contribution leg, ordered by the module's load order. Only modules
    /// resolvable from the service provider as <see cref="ExcelModuleBase"/> take part.
    /// </summary>
    private void RunContributionPass(IServiceProvider services)
    {
        // OrderBy is stable, so modules with equal LoadOrder keep their GetModuleTypes order. For
        // example, A(10), B(0), C(10) run as B, A, C.
        foreach (var moduleType in GetModuleTypes().OrderBy(t => AppModuleAttribute.FromType(t).LoadOrder))
        {
            // Types that aren't resolvable, or don't derive from ExcelModuleBase, are skipped
            // without a log entry.
            if (services.GetService(moduleType) is ExcelModuleBase module)
                module.RunContributionLeg(services);
        }
    }

    /// <summary>
    /// Calls ITaskPaneContributor.ConfigureTaskPanes for every module that implements the
    /// interface and is resolvable from the service provider, passing the shared
    /// <see cref="TaskPaneBuilder"/>.
    /// </summary>
    private void ConfigureTaskPanes(IServiceProvider services)
    {
        var builder = services.GetRequiredService<TaskPaneBuilder>();
        // Unlike the contribution pass, this follows GetModuleTypes order without sorting.
        foreach (var moduleType in GetModuleTypes())
        {
            if (typeof(ITaskPaneContributor).IsAssignableFrom(moduleType)
                && services.GetService(moduleType) is ITaskPaneContributor contributor)
            {
                contributor.ConfigureTaskPanes(builder);
            }
        }
    }

    #endregion

    #region Error Handling

    /// <summary>
    /// Handles fatal errors during add-in initialization: logs the error and displays a
    /// dialog with the failure message. The exception is not rethrown.
    /// </summary>
    private void HandleFatalError(Exception ex)
    {
        // If the failure happened before the logger was created, only the dialog reports it.
        _logger?.AddInError("AutoOpen", ex);
        if (DesktopUiAvailable)
            ShowFatalErrorDialog(ex);
    }

    private void ShowFatalErrorDialog(Exception ex)
    {
        // The dialog is modal, so AutoOpen blocks until the user dismisses it.
        System.Windows.Forms.MessageBox.Show(
            $"Failed to load {ProductName}:\n\n{ex.Message}",
            $"{ProductName} - Error",
            System.Windows.Forms.MessageBoxButtons.OK,
            System.Windows.Forms.MessageBoxIcon.Error);
    }

    #endregion
}
