using Microsoft.Extensions.DependencyInjection;
using Mimebex.Search.Abstractions;
using Mimebex.Search.Indexing;
using Mimebex.Search.Models;

namespace Mimebex.Search.DependencyInjection;

/// <summary>
/// Dependency injection container registration helpers for Mimebex.Search.
/// </summary>
/// <example>
/// <code>
/// builder.Services.AddSearch(options => {
///     options.DefaultIndexPath = Path.Combine(builder.Environment.ContentRootPath, "Data");
/// });
/// </code>
/// </example>
public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Registers search configuration options into the service container.
    /// </summary>
    /// <param name="services">The dependency injection container.</param>
    /// <param name="configure">Optional lambda to configure search settings.</param>
    public static IServiceCollection AddSearch(
        this IServiceCollection services,
        Action<SearchOptions>? configure = null)
    {
        // Configure also registers the options services. AddOptions does the same without a
        // callback, so IOptions of SearchOptions can be resolved with default values either way.
        if (configure != null)
        {
            services.Configure(configure);
        }
        else
        {
            services.AddOptions<SearchOptions>();
        }

        return services;
    }

    /// <summary>
    /// Registers a search index as a singleton in the dependency injection container,
    /// reading DefaultIndexPath and AutoCommit from available options.
    /// </summary>
    /// <typeparam name="TDocument">The document type the index stores.</typeparam>
    /// <param name="services">The dependency injection container.</param>
    /// <param name="indexName">A unique name for this index, used for folder names on disk.</param>
    /// <param name="configure">A lambda to configure field mappings and analyzers.</param>
    public static IServiceCollection AddSearchIndex<TDocument>(
        this IServiceCollection services,
        string indexName,
        Action<SearchIndexBuilder<TDocument>> configure)
        where TDocument : ISearchDocument
    {
        // The factory runs once, on the first resolve, so the index directory opens then and not
        // during registration.
        services.AddSingleton<ISearchIndex<TDocument>>(sp =>
        {
            // If no options are registered, GetService returns null and default SearchOptions are
            // used.
            var options = sp.GetService<Microsoft.Extensions.Options.IOptions<SearchOptions>>()?.Value ?? new SearchOptions();
            var builder = new SearchIndexBuilder<TDocument>();
            
            // Each index gets its own subfolder, for example "Data" and "People" give
            // "Data/People". Without a path the builder keeps its in-memory default.
            if (!string.IsNullOrEmpty(options.DefaultIndexPath))
            {
                var fullPath = System.IO.Path.Combine(options.DefaultIndexPath, indexName);
                builder.WithDirectory(fullPath);
            }

            builder.WithAutoCommit(options.AutoCommit);
            
            // This runs after the defaults above, so the caller's lambda can override the storage
            // and auto-commit settings.
            configure(builder);
            return builder.Build();
        });

        return services;
    }
}
