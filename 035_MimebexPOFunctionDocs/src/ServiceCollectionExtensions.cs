/*
 * Registers a documentation parser, a repository provider and the repository in one call. The
 * provider wraps a markdown repository built over resources embedded in the assembly that holds
 * AddPOFunctionDocsAnchor, and the repository registration reads that provider.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Mimebex.Excel.FunctionDocs.Core;

namespace Mimebex.PO.FunctionDocs;

/// <summary>
/// DI registration helpers for Plain Ole Function Documentation.
/// Registers parser + repository.
/// </summary>
public static class ServiceCollectionExtensions
{
    public static IServiceCollection AddPOFunctionDocs(this IServiceCollection services)
    {
        // TryAdd keeps any parser registered earlier, so callers can substitute their own before
        // calling this.
        services.TryAddSingleton<IFunctionDocParser, FunctionDocParser>();

        services.AddSingleton<IFunctionDocRepositoryProvider>(sp =>
        {
            var repo = new EmbeddedMarkdownFunctionDocRepository(
                sp.GetRequiredService<IFunctionDocParser>(),
                typeof(AddPOFunctionDocsAnchor).Assembly,
                "Mimebex.PO.FunctionDocs.FunctionDocs"
            );
            return new FunctionDocRepositoryProviderAdapter(repo);
        });

        // The repository is taken from the singleton provider rather than built again, so both
        // services draw on the same provider.
        services.AddSingleton<IFunctionDocRepository>(sp => sp.GetRequiredService<IFunctionDocRepositoryProvider>().Repository);
        return services;
    }
}
