using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Mimebex.Content.V2.Packs.ExcelDna;
using Mimebex.Excel.Blueprints.Core;
using Mimebex.Excel.Core;
using Mimebex.Excel.FunctionDocs.Core;
using Mimebex.Excel.FunctionDocs.XllExpress;
using Mimebex.Excel.Functions.Core;
using Mimebex.Excel.Lambdas.Core;
using Mimebex.PO.Blueprints.V2.Resources;
using Mimebex.PO.Content.Services;
using Mimebex.PO.Lambdas.V2.Resources;
using Mimebex.PO.Snippets;
using Mimebex.PO.Snippets.Catalog;
using Mimebex.PO.Taxonomy;
using Mimebex.PO.Web.Api.Client;
using Mimebex.Taxonomy;
using Mimebex.XllExpress.DataSources;
using Mimebex.XllExpress.Extensibility.Builders;

namespace Mimebex.PO.Content;

/// <summary>
/// The PO content stacks the content modules register: for each kind, the API client, the downloaded cache
/// (refreshed by the content refresh loop as an <see cref="IRefreshableContentCache"/>) and the source manager that
/// serves the cache over the embedded catalog.
/// </summary>
public static class ServiceCollectionExtensions
{
    public static IServiceCollection AddPoTaxonomyContent(this IServiceCollection services)
    {
        AddClientUnlessPresent<ITaxonomyApiClientV2>(services, s => s.AddProductionTaxonomyApiClient());
        AddCache<CachedV2TaxonomySource>(services);
        // Mimebex.PO.Taxonomy's ITaxonomyRepository is the embedded catalog: it is taken out and handed to the
        // manager, which is the ITaxonomyRepository everyone else resolves.
        var embedded = services.AddPOTaxonomy().Last(d => d.ServiceType == typeof(ITaxonomyRepository));
        services.Remove(embedded);
        services.AddSingleton(sp => new TaxonomySourceManager(
            sp.GetRequiredService<CachedV2TaxonomySource>(),
            (ITaxonomyRepository)embedded.ImplementationFactory!(sp),
            sp.GetRequiredService<ILogger<TaxonomySourceManager>>()));
        services.AddSingleton<ITaxonomyRepository>(sp => sp.GetRequiredService<TaxonomySourceManager>());
        return services;
    }

    public static IServiceCollection AddPoSnippetContent(this IServiceCollection services)
    {
        AddClientUnlessPresent<ISnippetsApiClientV2>(services, s => s.AddProductionSnippetsApiClient());
        AddCache<CachedV2SnippetSource>(services);
        services.AddSingleton<EmbeddedSnippetRepository>();
        services.AddSingleton(sp => new SnippetSourceManager(
            sp.GetRequiredService<CachedV2SnippetSource>(),
            sp.GetRequiredService<EmbeddedSnippetRepository>(),
            sp.GetRequiredService<ILogger<SnippetSourceManager>>()));
        services.AddSingleton<ISnippetRepository>(sp => sp.GetRequiredService<SnippetSourceManager>());
        services.AddSingleton(sp => new PackSnippetSource(sp.GetRequiredService<ISnippetRepository>()));
        // The pack's authored snippets come first; the worked-example and scaffold sources answer the rest.
        services.AddSingleton(sp => new SnippetResolver([sp.GetRequiredService<PackSnippetSource>(), .. SnippetResolver.DefaultSources]));
        return services;
    }

    public static IServiceCollection AddPoBlueprintContent(this IServiceCollection services)
    {
        AddClientUnlessPresent<IBlueprintApiClientV2>(services, s => s.AddProductionBlueprintApiClient());
        AddCache<CachedV2BlueprintSource>(services);
        // The Blueprint Manager's IBlueprintProvider: the cache over the embedded V2 pack, registered before the
        // pack's own provider, which then stands aside.
        services.AddSingleton(sp => new BlueprintSourceManager(
            sp.GetRequiredService<CachedV2BlueprintSource>(),
            BlueprintV2Pack.Reader.Provider(),
            sp.GetRequiredService<ILogger<BlueprintSourceManager>>()));
        services.AddSingleton<IBlueprintProvider>(sp => sp.GetRequiredService<BlueprintSourceManager>());
        return services.AddPOBlueprintsV2Packs();
    }

    public static IServiceCollection AddPoLambdaContent(this IServiceCollection services)
    {
        AddClientUnlessPresent<ILambdaApiClientV2>(services, s => s.AddProductionLambdaApiClient());
        AddCache<CachedV2LambdaSource>(services);
        services.AddSingleton(sp => new LambdaSourceManager(
            sp.GetRequiredService<CachedV2LambdaSource>(),
            LambdaV2Pack.Reader,
            sp.GetRequiredService<ILogger<LambdaSourceManager>>()));
        services.AddSingleton<ILambdaProvider>(sp => sp.GetRequiredService<LambdaSourceManager>());
        return services;
    }

    /// <summary>Snapshot delivery (blueprint inserter, lambda pack installer) into the active workbook.</summary>
    public static IServiceCollection AddPoSnapshotInsert(this IServiceCollection services)
        => services.AddPackSnapshotInsert();

    public static IServiceCollection AddPoFunctionDocContent(this IServiceCollection services)
    {
        AddClientUnlessPresent<IFunctionDocApiClientV1>(services, s => s.AddProductionFunctionDocApiClient());
        // The add-in's own docs: Mimebex.PO.FunctionDocs' embedded markdown, then the metadata of the UDFs the
        // function modules register with the host's UDF builder (read when the docs are first loaded).
        var udfs = services.LastOrDefault(d => d.ServiceType == typeof(IUdfBuilder))?.ImplementationInstance as IUdfBuilder;
        services.AddFunctionDocs(o =>
        {
            o.Assemblies.Add(typeof(Mimebex.PO.FunctionDocs.ServiceCollectionExtensions).Assembly);
            if (udfs is not null) o.UdfSource = () => RegisteredUdfs(udfs);
        });
        AddCache<CachedFunctionDocSource>(services);
        services.AddSingleton(sp =>
        {
            var local = sp.GetRequiredService<CompositeFunctionDocRepository>();
            local.UseMarkdownFiles = true;
            return new FunctionDocSourceManager(sp.GetRequiredService<CachedFunctionDocSource>(), local,
                sp.GetRequiredService<ILogger<FunctionDocSourceManager>>());
        });
        services.AddSingleton<IFunctionDocRepository>(sp => sp.GetRequiredService<FunctionDocSourceManager>());
        services.AddSingleton<IFunctionDocCatalog>(sp => sp.GetRequiredService<FunctionDocSourceManager>());
        return services;
    }

    /// <summary>Each registered UDF with the category it is registered under (the module's override, else its own).</summary>
    private static IEnumerable<(ExcelUDF udf, string category)> RegisteredUdfs(IUdfBuilder udfs)
        => udfs.UdfLibrariesWithOptions.SelectMany(library => library.Type
            .GetMethods(BindingFlags.Public | BindingFlags.Static)
            .Where(m => m.GetCustomAttribute<ExcelUDF>() is not null)
            .Select(ExcelUDF.GetFromMethodInfo)
            .Select(udf => (udf, library.Options.OverrideCategory ?? udf.CategoryName)));

    private static void AddCache<TCache>(IServiceCollection services) where TCache : class, IRefreshableContentCache
    {
        services.AddSingleton<TCache>();
        // The content refresh loop walks every IRefreshableContentCache.
        services.AddSingleton<IRefreshableContentCache>(sp => sp.GetRequiredService<TCache>());
    }

    /// <summary>
    /// A client the host registered first (pointed at the "ContentApi.BaseUrl" setting) wins; otherwise the
    /// production one.
    /// </summary>
    private static void AddClientUnlessPresent<TClient>(IServiceCollection services, Func<IServiceCollection, IServiceCollection> addProduction)
    {
        if (!services.Any(d => d.ServiceType == typeof(TClient))) addProduction(services);
    }
}
