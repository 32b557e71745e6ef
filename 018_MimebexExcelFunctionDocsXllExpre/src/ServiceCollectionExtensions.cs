/*
 * Registers the function-doc services in a DI container as singletons: the parser, the UDF mapper,
 * a composite repository, and an in-memory catalog. The composite is built by a factory on first
 * resolution. It combines one embedded-markdown repository per configured assembly that carries
 * doc resources with an optional UDF-derived source, and the same instance also answers requests
 * for `IFunctionDocRepository`.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using Mimebex.Excel.FunctionDocs.Core;
using Mimebex.Excel.Functions.Core;

namespace Mimebex.Excel.FunctionDocs.XllExpress;

public static class ServiceCollectionExtensions
{
    public static IServiceCollection AddFunctionDocs(this IServiceCollection services)
    {
        return services.AddFunctionDocs(_ => { });
    }

    public static IServiceCollection AddFunctionDocs(
        this IServiceCollection services,
        Action<FunctionDocsOptions> configure)
    {
        var options = new FunctionDocsOptions();
        // The callback runs once, during registration. The same options object is read later, when
        // the composite repository is first resolved.
        configure(options);

        services.AddSingleton<IFunctionDocParser, FunctionDocParser>();
        services.AddSingleton<FunctionDocFromUdfMapper>();

        // Repositories are added in the order of `options.Assemblies`. Assemblies without matching
        // markdown resources are skipped.
        services.AddSingleton<CompositeFunctionDocRepository>(sp =>
        {
            IFunctionDocParser parser = sp.GetRequiredService<IFunctionDocParser>();
            FunctionDocFromUdfMapper mapper = sp.GetRequiredService<FunctionDocFromUdfMapper>();
            var repositories = new List<IFunctionDocRepository>();

            foreach (Assembly assembly in options.Assemblies)
            {
                EmbeddedMarkdownFunctionDocRepository? provider = TryCreateProvider(parser, assembly);
                if (provider is not null)
                {
                    repositories.Add(provider);
                }
            }

            // The UDF source is wrapped rather than called here, so UDFs are enumerated only when
            // the composite invokes the factory. Each tuple's category is passed as the override.
            Func<IEnumerable<FunctionDoc>>? udfFactory = options.UdfSource is { } udfSource
                ? () => udfSource().Select(t => mapper.CreateFromUdf(t.udf, t.category))
                : null;

            return new CompositeFunctionDocRepository(repositories, udfFactory);
        });

        // This returns the composite singleton itself rather than building a second repository.
        services.AddSingleton<IFunctionDocRepository>(sp =>
            sp.GetRequiredService<CompositeFunctionDocRepository>());

        services.AddSingleton<IFunctionDocCatalog, InMemoryFunctionDocCatalog>();

        return services;
    }

    private static EmbeddedMarkdownFunctionDocRepository? TryCreateProvider(
        IFunctionDocParser parser,
        Assembly assembly)
    {
        // An assembly whose name is null gets no repository.
        string? assemblyName = assembly.GetName().Name;
        if (assemblyName is null)
        {
            return null;
        }

        // For example, an assembly named "Foo" with the resource "Foo.FunctionDocs.Create.md"
        // qualifies. Both the prefix and the suffix are matched without regard to case.
        string resourcePrefix = assemblyName + ".FunctionDocs";
        bool hasDocs = assembly.GetManifestResourceNames()
            .Any(n => n.StartsWith(resourcePrefix, StringComparison.OrdinalIgnoreCase)
                && n.EndsWith(".md", StringComparison.OrdinalIgnoreCase));

        return hasDocs ? new EmbeddedMarkdownFunctionDocRepository(parser, assembly, resourcePrefix) : null;
    }
}

public sealed class FunctionDocsOptions
{
    public List<Assembly> Assemblies { get; } = [];
    /// <summary>
    /// When this is null, the composite receives no UDF factory.
    /// </summary>
    public Func<IEnumerable<(ExcelUDF udf, string category)>>? UdfSource { get; set; }
}
