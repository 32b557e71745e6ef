namespace Mimebex.PO.Module.Manifest;

using Mimebex.ModuleExpress;
using Mimebex.PO.Web.Api.Client;
using Mimebex.XllExpress.DataSources;
using Mimebex.XllExpress.Extensibility;
using Mimebex.XllExpress.Extensibility.Hosting;
using Mimebex.XllExpress.Module.Updates.Contracts;
using Microsoft.Extensions.DependencyInjection;

/// <summary>
/// Registers the PO aggregated content-manifest client and the two
/// adapters that make every XllExpress consumer of
/// <see cref="IContentManifestProvider"/> / <see cref="IUpdateManifestSource"/>
/// route through the manifest endpoint instead of running per-cache
/// version checks.
/// </summary>
[AppModule(
    Id = "Mimebex.PO.Manifest",
    Name = "Manifest API",
    LoadOrder = 105)]
public sealed class ManifestApiModule : ExcelModuleBase
{
    public override ModuleDescriptor Describe()
        => new()
        {
            Description = "PO aggregated content-manifest client + ContentRefresh / Updates adapters"
        };

    public ManifestApiModule(IAddinContext context) : base(context) { }

    public override void ConfigureServices(IServiceCollection services)
    {
        // Registers the IManifestApiClient that both adapter factories below resolve; without it
        // their GetRequiredService calls throw. A client the host registered first (pointed at the
        // "ContentApi.BaseUrl" setting) is kept.
        if (!services.Any(d => d.ServiceType == typeof(IManifestApiClient)))
            services.AddProductionManifestApiClient();

        // Singletons: every consumer of either contract shares one adapter instance and one
        // client.
        services.AddSingleton<IContentManifestProvider>(
            sp => new PoManifestProvider(
                sp.GetRequiredService<IManifestApiClient>(),
                sp.GetRequiredService<Microsoft.Extensions.Logging.ILogger<PoManifestProvider>>()));

        services.AddSingleton<IUpdateManifestSource>(
            sp => new ManifestApiUpdateSource(
                sp.GetRequiredService<IManifestApiClient>()));
    }

    /// <summary>
    /// All work happens in ConfigureServices; the kernel builder needs nothing from this module.
    /// </summary>
    public override void Configure(IExcelKernelBuilder builder) { /* no-op */ }
}
