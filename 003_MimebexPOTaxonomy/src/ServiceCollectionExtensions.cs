/*
 * Registers a singleton TaxonomyParser and a singleton ITaxonomyRepository, built from that
 * parser, the assembly holding AddPOTaxonomyAnchor, and a catalog name string.
 */
using Microsoft.Extensions.DependencyInjection;
using Mimebex.Taxonomy;

namespace Mimebex.PO.Taxonomy;

public static class ServiceCollectionExtensions
{
    public static IServiceCollection AddPOTaxonomy(this IServiceCollection services)
    {
        services.AddSingleton<TaxonomyParser>();

        // The factory runs on first resolution and is given the same shared parser instance.
        services.AddSingleton<ITaxonomyRepository>(sp =>
            new EmbeddedMarkdownTaxonomyRepository(
                sp.GetRequiredService<TaxonomyParser>(),
                typeof(AddPOTaxonomyAnchor).Assembly,
                "Mimebex.PO.Taxonomy.Catalog"));

        return services;
    }
}
