using Microsoft.Extensions.DependencyInjection;
using Mimebex.ModuleExpress;
using Mimebex.XllExpress.Extensibility;
using Mimebex.XllExpress.Aspects;
using Mimebex.XllExpress.Extensibility.Hosting;
using Mimebex.XllExpress.Module.Functions.Contracts;
using Mimebex.XllExpress.Module.Blueprints.Contracts;
using Mimebex.XllExpress.Module.Lambdas.Contracts;

namespace Mimebex.PO.Module.Udf.Library;

/// <summary>
/// Serves PO's curated function hierarchy to the Function Browser.
///
/// Every category, folder, and function is placement data read by this namespace's
/// taxonomy tree sources over the host's installed repository, and the vocabulary
/// they join to lives in <c>Mimebex.Taxonomy</c>, not in this assembly.
/// </summary>
[AppModule(Id = "Mimebex.Udf.RibbonGroup", Name = "Function Library")]
public class UdfLibraryModule : ExcelModuleBase
{
    public override ModuleDescriptor Describe() => new()
    {
        Description = "PO's curated function hierarchy and cache action for the Function Browser.",
    };

    public UdfLibraryModule(IAddinContext context) : base(context) { }

    public override void ConfigureServices(IServiceCollection services)
    {
        // As singletons, each source subscribes to taxonomy changes once, and the container
        // disposes it, releasing that subscription.
        services.AddSingleton<IFunctionTreeSource, TaxonomyFunctionTreeSource>();
        services.AddSingleton<ILambdaTreeSource, TaxonomyLambdaTreeSource>();
        services.AddSingleton<IBlueprintTreeSource, TaxonomyBlueprintTreeSource>();

        services.AddSingleton<IFunctionCacheCleaner, UdfMemoizerCacheCleaner>();
    }
}

/// <summary>
/// This holds no state, so the single registered instance can serve every caller of the cache
/// action.
/// </summary>
public sealed class UdfMemoizerCacheCleaner : IFunctionCacheCleaner
{
    public void Clear()
    { UdfMemoizer.ClearAll(); }
}
