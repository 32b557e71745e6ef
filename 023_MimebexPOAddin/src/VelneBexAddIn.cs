/*
 * Bootstraps the add-in. It lists the modules to load and registers services: the shared
 * configuration, a UDF runtime setup carrying the full exception-to-Excel-error table, and feature
 * management built from those modules' rules. Before modules initialize it creates a logger and
 * subscribes to license-change messages, which are then logged. After they initialize it
 * subscribes to process exit, where task panes are closed, telemetry flushed and loggers reset.
 * Static properties give other code lookups of settings, ribbon metadata and the task pane manager
 * from the current add-in context.
 */
using CommunityToolkit.Mvvm.Messaging;
using ExcelDna.Integration;
using ExcelDna.Integration.CustomUI;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Mimebex.Features;
using Mimebex.Licensing.Contracts;
using Mimebex.Logging.AppInsight;
using Mimebex.Logging.Framework;
using Mimebex.PO.Addin.Common;
using Mimebex.PO.Module.Blueprints.Content;
using Mimebex.PO.Module.CaseGenerator;
using Mimebex.PO.Module.Functions.Content;
using Mimebex.PO.Module.Manifest;
using Mimebex.PO.Module.LasImport;
using Mimebex.PO.Module.Lambdas.Content;
using Mimebex.PO.Module.SimResultImport;
using Mimebex.PO.Module.Snippets.Content;
using Mimebex.PO.Module.Taxonomy.Content;
using Mimebex.PO.Module.Udf.Category.DCA;
using Mimebex.PO.Module.Udf.Category.EoS;
using Mimebex.PO.Module.Udf.Category.FA;
using Mimebex.PO.Module.Udf.Category.FPP;
using Mimebex.PO.Module.Udf.Category.Frac;
using Mimebex.PO.Module.Udf.Category.ESP;
using Mimebex.PO.Module.Udf.Category.GL;
using Mimebex.PO.Module.Udf.Category.IPR;
using Mimebex.PO.Module.Udf.Category.MBE;
using Mimebex.PO.Module.Udf.Category.PTA;
using Mimebex.PO.Module.Udf.Category.PVT;
using Mimebex.PO.Module.Udf.Category.RP;
using Mimebex.PO.Module.Udf.Category.SCAL;
using Mimebex.PO.Module.Udf.Category.SF;
using Mimebex.PO.Module.Udf.Category.Utilities;
using Mimebex.PO.Module.Udf.Category.VFP;
using Mimebex.PO.Module.Udf.Library;
using Mimebex.PO.Module.UnitConverter;
using Mimebex.Setting;
using Mimebex.XllExpress.Aspects;
using Mimebex.XllExpress.Aspects.Handlers;
using Mimebex.XllExpress.Extensibility.Hosting;
using Mimebex.XllExpress.Extensibility.Messages;
using Mimebex.XllExpress.Extensibility.Services;
using Mimebex.XllExpress.Hosting;
using Mimebex.XllExpress.Licensing;
using Mimebex.XllExpress.Module.About;
using Mimebex.XllExpress.Module.AddinSearch;
using Mimebex.XllExpress.Module.Blueprints;
using Mimebex.XllExpress.Module.ContentRefresh;
using Mimebex.XllExpress.Module.ExcelInterop;
using Mimebex.XllExpress.Module.Functions;
using Mimebex.XllExpress.Module.Lambdas;
using Mimebex.XllExpress.Module.Licensing;
using Mimebex.XllExpress.Module.ProductFeedback;
using Mimebex.XllExpress.Module.Settings;
using Mimebex.XllExpress.Module.Telemetry;
using Mimebex.XllExpress.Module.UdfRuntime;
using Mimebex.XllExpress.Module.Updates;
using Mimebex.XllExpress.TaskPane;

namespace Mimebex.PO.Addin;

// Inside Mimebex.PO, the name Version would otherwise be the namespace Mimebex.PO.Version.
using Version = System.Version;

public class VelneBexAddIn : ExcelDnaBootstrap
{
    /// <summary>
    /// Resolved on first use, not when the type loads. If the first read finds no context or no
    /// service, Lazy caches that null and returns it for the rest of the process.
    /// </summary>
    private static readonly Lazy<ModuleTaskPaneManager?> _lazyModuleTaskPaneManager
        = new(() => AddinContext.Current?.Services?.GetService<ModuleTaskPaneManager>());

    private                 ILogger?                     _logger;

    protected override string ProductName    => "VelneBex";
    /// <summary>
    /// Through ProductVersion this value also feeds FeatureContext.Create in ConfigureServices.
    /// </summary>
    protected override Version ProductVersion => Product.Version;

    /// <summary>
    /// Looked up again on each read, unlike ModuleTaskPaneManager. The result is null when there is
    /// no current context or no such service.
    /// </summary>
    public static Mimebex.Setting.ICoreSettingService? Settings => AddinContext.Current?.Services.GetService<ICoreSettingService>();

    public static IRibbonItemMetadataProvider? MetadataProvider => AddinContext.Current?.Services.GetService<IRibbonItemMetadataProvider>();

    /// <summary>
    /// Backed by the Lazy field, so the first read fixes the value for the process.
    /// </summary>
    public static ModuleTaskPaneManager? ModuleTaskPaneManager => _lazyModuleTaskPaneManager.Value;

    /// <summary>
    /// VelneBexFeatures.Rules has an entry for each type yielded here. A module added to
    /// this list should also get a rule there.
    /// </summary>
    public override IEnumerable<Type> GetModuleTypes()
    {
        // Each enumeration yields the same 40 types in this order. BuildFeatureCatalog passes this
        // same sequence to VelneBexFeatures.Build.
        yield return typeof(LicensingModule);
        yield return typeof(SettingsModule);
        yield return typeof(TelemetryModule);
        yield return typeof(ExcelInteropModule);
        yield return typeof(AddinSearchModule);
        yield return typeof(UdfRuntimeModule);
        yield return typeof(TaxonomyContentModule);
        yield return typeof(SnippetContentModule);
        yield return typeof(BlueprintContentModule);
        yield return typeof(LambdaContentModule);
        yield return typeof(FunctionDocContentModule);
        yield return typeof(ManifestApiModule);
        yield return typeof(PvtFunctionsModule);
        yield return typeof(DcaFunctionsModule);
        yield return typeof(EosFunctionsModule);
        yield return typeof(VfpFunctionsModule);
        yield return typeof(IprFunctionsModule);
        yield return typeof(PtaFunctionsModule);
        yield return typeof(ScalFunctionsModule);
        yield return typeof(UtilitiesFunctionsModule);
        yield return typeof(FppFunctionsModule);
        yield return typeof(MbeFunctionsModule);
        yield return typeof(EspFunctionsModule);
        yield return typeof(GlFunctionsModule);
        yield return typeof(FaFunctionsModule);
        yield return typeof(FracFunctionsModule);
        yield return typeof(RpFunctionsModule);
        yield return typeof(SfFunctionsModule);
        yield return typeof(UdfLibraryModule);
        yield return typeof(UpdatesModule);
        yield return typeof(UnitConverterModule);
        yield return typeof(FunctionBrowserModule);
        yield return typeof(LambdaManagerModule);
        yield return typeof(BlueprintManagerModule);
        yield return typeof(SimResultImportModule);
        yield return typeof(LasImportModule);
        yield return typeof(CaseGeneratorModule);
        yield return typeof(AboutModule);
        yield return typeof(ProductFeedbackModule);
        yield return typeof(ContentRefreshModule);
    }

    protected override void ConfigureServices(IServiceCollection services)
    {
        ServiceConfiguration.ConfigureServices(services);

        // FullMap is used, so unit and physics exceptions map as well as the basic .NET ones. For
        // example, a DivideByZeroException becomes #DIV/0! and an IncompatibleUnitsException
        // becomes #N/A.
        services.AddSingleton<IUdfRuntimeConfiguration>(new UdfRuntimeConfiguration
        {
            ErrorMap = ExcelErrorMap.FullMap(),
            InstallIntelliSense = true
        });

        // The catalog comes from the virtual BuildFeatureCatalog, so a subclass can supply other
        // rules. The feature context gets the product version and null for its other argument.
        services.AddFeatureManagement(BuildFeatureCatalog(), FeatureContext.Create(ProductVersion, null));
    }

    protected virtual IFeatureCatalog BuildFeatureCatalog()
    {
        // Uses the same module list the host loads, so a module without an entry in
        // VelneBexFeatures.Rules reaches HostFeatureCatalogs.Build without a rule.
        return VelneBexFeatures.Build(GetModuleTypes());
    }

    protected override void OnBeforeModulesInitialized()
    {
        // Stays null when there is no current context.
        _logger = AddinContext.Current?.CreateLogger(GetType());
        // The type object, not this instance, is the recipient. The handler ignores the message
        // and sender and reads the license state itself.
        AddinContext.Current?.Messenger?.Register<LicenseChangedMessage>(typeof(VelneBexAddIn), (_, _) => OnLicenseChanged());
    }

    protected override void OnAfterModulesInitialized()
    {
        AppDomain.CurrentDomain.ProcessExit += OnProcessExit;
    }

    private static void OnLicenseChanged()
    {
        try
        {
            // A new logger is created because this method is static and cannot use the _logger
            // field.
            var logger = AddinContext.Current?.CreateLogger(typeof(VelneBexAddIn));
            var licenseState = AddinContext.Current?.Services.GetService<ILicenseState>();
            LicenseView? current = licenseState?.Current;

            // This is true only when a license state service exists and reports licensed. A
            // missing context or service falls to the invalid branch.
            if (licenseState?.IsLicensed is true)
            {
                // The end date is written as four-digit year, month and day joined by hyphens. A
                // missing view or end date logs "none".
                string expiration = current?.TermEnd?.ToString("yyyy-MM-dd") ?? "none";
                // The type falls back to "Unknown" only when the current view is null.
                logger?.LicenseValid(current?.Type.ToString() ?? "Unknown", expiration);
            }
            else
            {
                logger?.LicenseInvalid("License state changed to invalid");
            }
        }
        catch (Exception ex)
        {
            // Any exception raised while reading or logging the state is caught and logged here
            // and does not reach the code that sent the message.
            AddinContext.Current?.CreateLogger(typeof(VelneBexAddIn))
                ?.LicenseError(ex);
        }
    }

    private void OnProcessExit(object? sender, EventArgs e)
    {
        // Close all registered task panes on process exit
        if (_lazyModuleTaskPaneManager.IsValueCreated)
        {
            // Checking IsValueCreated first avoids creating the manager during exit only to close
            // it. If the cached value is null, nothing is closed.
            _lazyModuleTaskPaneManager.Value?.CloseAll();
        }

        // Flush telemetry before process exit to ensure all events are sent
        AddinContext.Current?.Services?
            .FlushApplicationInsights();

        // Loggers are reset only after the telemetry flush above has been requested.
        LoggerManager.Reset();
    }
}
