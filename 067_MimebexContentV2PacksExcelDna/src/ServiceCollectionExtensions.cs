namespace Mimebex.Content.V2.Packs.ExcelDna;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Mimebex.Content.V2.ExcelDna;
using Mimebex.Excel.Blueprints.Core;
using Mimebex.Excel.Blueprints.OpenXml;
using Mimebex.Excel.Core;
using Mimebex.Excel.Lambdas.Core;

// ---------------------------------------------------------------------------
//  ServiceCollectionExtensions — pack wiring.
//
//  AddPackSnapshotInsert wires only the snapshot-delivery surface:
//  IBlueprintInserter → SnapshotBlueprintInserter, ILambdaPackInstaller →
//  SnapshotLambdaPackInstaller, both over IComposedContentInserter, plus the
//  workbook-name map. It registers no catalog provider. TryAdd throughout:
//  a prior registration wins.
//
//  AddPackOnlyContent = AddPackSnapshotInsert + the in-memory providers
//  (InMemoryBlueprintProvider, InMemoryLambdaProvider) as the catalog
//  providers.
// ---------------------------------------------------------------------------

/// <summary>
/// Pack wiring: snapshot-delivery inserters (over the composed-content
/// sink) and the in-memory providers for a pack-only host.
/// </summary>
public static class ServiceCollectionExtensions
{
    public static IServiceCollection AddPackSnapshotInsert(this IServiceCollection services)
    {
        // TryAdd keeps a sink the host registered first. Both inserters below then share this
        // single instance.
        services.TryAddSingleton<IComposedContentInserter, ComposedContentInserter>();
        services.TryAddSingleton<IBlueprintInserter, SnapshotBlueprintInserter>();
        services.TryAddSingleton<ILambdaPackInstaller, SnapshotLambdaPackInstaller>();
        // The active workbook's defined names, read over the live COM
        // Application.
        services.TryAddSingleton<IWorkbookNameMap, ExcelWorkbookNameMap>();
        return services;
    }

    public static IServiceCollection AddPackOnlyContent(this IServiceCollection services)
    {
        // Unlike the TryAdd calls, these are added on every call. They forward to the concrete
        // in-memory providers, which must themselves be registered, or resolving the interface
        // throws.
        services.AddSingleton<IBlueprintProvider>(sp =>
            sp.GetRequiredService<InMemoryBlueprintProvider>());
        services.AddSingleton<ILambdaProvider>(sp =>
            sp.GetRequiredService<InMemoryLambdaProvider>());
        return services.AddPackSnapshotInsert();
    }
}
