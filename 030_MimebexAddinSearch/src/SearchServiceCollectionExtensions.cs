/*
 * Registers AddinSearchService as a singleton for IAddinSearchService and returns the collection
 * so calls can chain.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Mimebex.AddinSearch;

public static class SearchServiceCollectionExtensions
{
    public static IServiceCollection AddAddinSearch(this IServiceCollection services)
    {
        services.AddSingleton<IAddinSearchService, AddinSearchService>();
        return services;
    }
}
