using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Mimebex.Excel.Lambdas.Core;

namespace Mimebex.PO.Lambdas.V2.Resources;

public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Registers an <see cref="ILambdaProvider"/> exposing the V2 lambda pack
    /// shipped with this assembly. Safe to call multiple times.
    /// </summary>
    public static IServiceCollection AddPOLambdasV2Packs(this IServiceCollection services)
    {
        // An earlier ILambdaProvider registration wins and makes this call a no-op. The factory
        // runs on first resolution, so Provider() errors surface there.
        services.TryAddSingleton<ILambdaProvider>(_ => LambdaV2Pack.Reader.Provider());
        return services;
    }
}
