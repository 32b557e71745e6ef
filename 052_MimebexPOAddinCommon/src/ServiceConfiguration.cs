/*
 * Builds the add-in's service registrations in one pass: redirect and product info, a settings
 * service rooted at the XLL directory, cache paths, the sign-in content gate, the token provider,
 * telemetry and then the host configuration. Settings are read while registering. A non-empty
 * telemetry connection string replaces the seed one. The compatibility setting is split on commas
 * and passed to CompatibilityKeys.Assume; an unset value gives one empty entry. A non-empty
 * content API base URL points all six content API clients at that server. The account server URL
 * goes on to AddPoHostConfiguration.
 */
using Microsoft.Extensions.DependencyInjection;
using Mimebex.PO.Addin.Common.Adapters;
using Mimebex.PO.Web.Api.Client;
using Mimebex.Setting;
using Mimebex.XllExpress.DataSources;
using Mimebex.XllExpress.Extensibility.Services;
using Mimebex.XllExpress.Module.ProductFeedback.Contracts;
using Mimebex.XllExpress.Module.Telemetry;
using Mimebex.XllExpress.Services;
using CompatibilityKeys = Mimebex.Excel.Core.Compatibility.RunningExcelFunctions;
using RedirectManager = Mimebex.XllExpress.Services.RedirectManager;

namespace Mimebex.PO.Addin.Common;

public static class ServiceConfiguration
{
    /// <summary>
    /// Keys read once while registering; their values are captured into the registrations made
    /// here.
    /// </summary>
    internal const string TelemetryConnectionStringSetting = "Telemetry.ConnectionString";
    internal const string AssumeMissingExcelFunctionsSetting = "Compatibility.AssumeMissingFunctions";
    internal const string AccountServerUrlSetting = "Account.ServerUrl";
    internal const string ContentApiBaseUrlSetting = "ContentApi.BaseUrl";

    /// <summary>
    /// Fallback used when the telemetry setting is missing or empty.
    /// </summary>
    private const string SeedApplicationInsightsConnectionString =
        "InstrumentationKey=00000000-0000-0000-0000-000000000000;" +
        "IngestionEndpoint=https://eastus-2.in.applicationinsights.azure.com/;" +
        "LiveEndpoint=https://eastus.livediagnostics.monitor.azure.com/";

    /// <summary>
    /// Must be called on the collection before the provider is built; it also calls
    /// CompatibilityKeys.Assume immediately, outside the container.
    /// </summary>
    public static void ConfigureServices(IServiceCollection services)
    {
        // Register shared Mimebex services
        services.Configure<RedirectManagerOptions>(options =>
        {
            // The same base is used by ProductInfo's parameterless constructor and by the license
            // URLs in PoHostConfiguration.
            options.BaseUrl = $"{Product.WebsiteUrl}go/";
        });
        services.AddSingleton<IRedirectManager, RedirectManager>();

        // Register host product information
        services.AddSingleton<IProductInfo, ProductInfo>();

        var installDirectory = AssemblyHelpers.GetInstallDirectory();
        // Created at once because its values are read below; the one instance is registered under
        // its own type and two interfaces, so all three resolve to it.
        var settingService = new SettingService(installDirectory);
        services.AddSingleton(settingService);
        services.AddSingleton<ICoreSettingService>(settingService);
        services.AddSingleton<ISettingService>(settingService);

        services.AddSingleton<ICachePathProvider>(_ =>
            new AppCachePathProvider(installDirectory));

        // Content refresh is gated on Clerk sign-in so cached content is only
        // served to signed-in users.
        services.AddSingleton<IContentRefreshGate, LicenseStateContentRefreshGate>();

        // Wire PO.Client to use Clerk authentication via ILicenseState
        services.AddSingleton<IAccessTokenProvider, ClerkAccessTokenProvider>();

        // Load shared product feedback configuration
        var feedback = new FeedbackConfiguration
        {
            ApplicationInsightsConnectionString = settingService.Get<string>(TelemetryConnectionStringSetting) is { Length: > 0 } appInsightsCs
                ? appInsightsCs
                : SeedApplicationInsightsConnectionString,
            ProductName = Product.Name,
            ProductVersion = Product.Version.ToString(3),
            DefaultEnabled = true
        };

        // Shares the version and connection string with feedback; TelemetryEnabled comes from the
        // stored product-feedback choice, not from feedback's DefaultEnabled.
        services.AddSingleton<Mimebex.XllExpress.Module.Telemetry.ITelemetryConfiguration>(new Mimebex.XllExpress.Module.Telemetry.TelemetryConfiguration
        {
            LogsDirectory = Path.Combine(installDirectory, "Logs"),
            DefaultLoggerName = "VelneBex",
            AppVersion = feedback.ProductVersion,
            InstallDate = settingService.GetInstallDate(),
            InstallationId = settingService.GetInstallationId(),
            ApplicationInsightsConnectionString = feedback.ApplicationInsightsConnectionString,
            TelemetryEnabled = settingService.GetProductFeedback()
        });

        // Compatibility scope
        CompatibilityKeys.Assume((settingService.Get<string>(AssumeMissingExcelFunctionsSetting) ?? string.Empty).Split(','));

        // The content API clients, when the setting names a server; otherwise the content modules
        // register the production ones.
        if (settingService.Get<string>(ContentApiBaseUrlSetting) is { Length: > 0 } contentApiBaseUrl)
            services.AddTaxonomyApiClient(contentApiBaseUrl).AddSnippetsApiClient(contentApiBaseUrl)
                .AddBlueprintApiClient(contentApiBaseUrl).AddLambdaApiClient(contentApiBaseUrl)
                .AddFunctionDocApiClient(contentApiBaseUrl).AddManifestApiClient(contentApiBaseUrl);

        // PO-specific configuration
        services.AddPoHostConfiguration(feedback, settingService.Get<string>(AccountServerUrlSetting));
    }
}
