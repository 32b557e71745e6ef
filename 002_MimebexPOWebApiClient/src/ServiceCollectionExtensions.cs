using System.Net.Http.Headers;
using Microsoft.Extensions.DependencyInjection;

namespace Mimebex.PO.Web.Api.Client;

/// <summary>
/// Extension methods for registering API client services in DI container.
/// </summary>
public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Creates an HttpClient using the access token provider stored in the service provider.
    /// </summary>
    public static HttpClient CreateApiHttpClient(IServiceProvider sp, string baseUrl)
    {
        // GetService rather than GetRequiredService, so the clients still resolve when no
        // IAccessTokenProvider is registered; the handler then receives null. Each call builds a
        // new handler and HttpClient, so every registered client owns its own connection pool.
        var httpClient = new HttpClient(new BearerTokenHandler(sp.GetService<IAccessTokenProvider>()))
        {
            BaseAddress = new Uri(baseUrl),
            Timeout = TimeSpan.FromSeconds(15)
        };
        return httpClient;
    }

    /// <summary>
    /// Adds a blueprint API client with the specified base URL.
    /// </summary>
    /// <param name="services">The service collection.</param>
    /// <param name="baseUrl">The base URL of the API.</param>
    /// <returns>The service collection for chaining.</returns>
    public static IServiceCollection AddBlueprintApiClient(
        this IServiceCollection services,
        string baseUrl)
    {
        // The factory runs once, on first resolution, so a bad baseUrl surfaces then rather than
        // at registration. It is registered under the concrete type so the interface registration
        // below can share the instance.
        services.AddSingleton<BlueprintApiClient>(sp =>
        {
            var logger = sp.GetRequiredService<Microsoft.Extensions.Logging.ILogger<BlueprintApiClient>>();
            var httpClient = CreateApiHttpClient(sp, baseUrl);
            return new BlueprintApiClient(httpClient, logger);
        });
        // Forwards to the concrete singleton, so BlueprintApiClient and IBlueprintApiClientV2
        // resolve to one instance and one HttpClient; a separate factory here would create a
        // second client.
        services.AddSingleton<IBlueprintApiClientV2>(sp => sp.GetRequiredService<BlueprintApiClient>());

        return services;
    }

    /// <summary>
    /// Adds a blueprint API client configured for production environment.
    /// </summary>
    public static IServiceCollection AddProductionBlueprintApiClient(
        this IServiceCollection services)
    {
        // AddSingleton appends rather than replaces, so calling this after another
        // AddBlueprintApiClient leaves two registrations, and single-service resolution returns
        // the last one added.
        return services.AddBlueprintApiClient("https://api.example");
    }

    /// <summary>
    /// Adds a blueprint API client configured for development/test environment.
    /// </summary>
    public static IServiceCollection AddDevelopmentBlueprintApiClient(
        this IServiceCollection services)
    {
        // Differs from the production registration only in host.
        return services.AddBlueprintApiClient("https://api-dev.example");
    }

    /// <summary>
    /// Adds a function documentation API client with the specified base URL.
    /// </summary>
    public static IServiceCollection AddFunctionDocApiClient(
        this IServiceCollection services,
        string baseUrl)
    {
        // Registered only under the interface; FunctionDocApiClient itself cannot be resolved from
        // the container, unlike the blueprint and lambda clients.
        services.AddSingleton<IFunctionDocApiClientV1>(sp =>
        {
            var logger = sp.GetRequiredService<Microsoft.Extensions.Logging.ILogger<FunctionDocApiClient>>();
            var httpClient = CreateApiHttpClient(sp, baseUrl);
            return new FunctionDocApiClient(httpClient, logger);
        });

        return services;
    }

    /// <summary>
    /// Adds a function documentation API client configured for production environment.
    /// </summary>
    public static IServiceCollection AddProductionFunctionDocApiClient(
        this IServiceCollection services)
    {
        return services.AddFunctionDocApiClient("https://api.example");
    }

    /// <summary>
    /// Adds a function documentation API client configured for development/test environment.
    /// </summary>
    public static IServiceCollection AddDevelopmentFunctionDocApiClient(
        this IServiceCollection services)
    {
        return services.AddFunctionDocApiClient("https://api-dev.example");
    }

    /// <summary>
    /// Adds a lambda API client with the specified base URL.
    /// </summary>
    /// <param name="services">The service collection.</param>
    /// <param name="baseUrl">The base URL of the API.</param>
    /// <returns>The service collection for chaining.</returns>
    public static IServiceCollection AddLambdaApiClient(
        this IServiceCollection services,
        string baseUrl)
    {
        // Same pattern as the blueprint client: concrete singleton first, interface forwarded to
        // it below.
        services.AddSingleton<LambdaApiClient>(sp =>
        {
            var logger = sp.GetRequiredService<Microsoft.Extensions.Logging.ILogger<LambdaApiClient>>();
            var httpClient = CreateApiHttpClient(sp, baseUrl);
            return new LambdaApiClient(httpClient, logger);
        });
        // Must resolve the concrete registration, not build a new client, to keep a single
        // instance.
        services.AddSingleton<ILambdaApiClientV2>(sp => sp.GetRequiredService<LambdaApiClient>());

        return services;
    }

    /// <summary>
    /// Adds a lambda API client configured for production environment.
    /// </summary>
    public static IServiceCollection AddProductionLambdaApiClient(
        this IServiceCollection services)
    {
        return services.AddLambdaApiClient("https://api.example");
    }

    /// <summary>
    /// Adds a lambda API client configured for development/test environment.
    /// </summary>
    public static IServiceCollection AddDevelopmentLambdaApiClient(
        this IServiceCollection services)
    {
        return services.AddLambdaApiClient("https://api-dev.example");
    }

    /// <summary>
    /// Adds a taxonomy API client with the specified base URL.
    /// </summary>
    public static IServiceCollection AddTaxonomyApiClient(
        this IServiceCollection services,
        string baseUrl)
    {
        services.AddSingleton<ITaxonomyApiClientV2>(sp =>
        {
            var logger = sp.GetRequiredService<Microsoft.Extensions.Logging.ILogger<TaxonomyApiClient>>();
            var httpClient = CreateApiHttpClient(sp, baseUrl);
            return new TaxonomyApiClient(httpClient, logger);
        });

        return services;
    }

    /// <summary>
    /// Adds a taxonomy API client configured for production environment.
    /// </summary>
    public static IServiceCollection AddProductionTaxonomyApiClient(
        this IServiceCollection services)
    {
        return services.AddTaxonomyApiClient("https://api.example");
    }

    /// <summary>
    /// Adds a taxonomy API client configured for development/test environment.
    /// </summary>
    public static IServiceCollection AddDevelopmentTaxonomyApiClient(
        this IServiceCollection services)
    {
        return services.AddTaxonomyApiClient("https://api-dev.example");
    }

    /// <summary>
    /// Adds a snippets API client with the specified base URL.
    /// </summary>
    public static IServiceCollection AddSnippetsApiClient(
        this IServiceCollection services,
        string baseUrl)
    {
        services.AddSingleton<ISnippetsApiClientV2>(sp =>
        {
            var logger = sp.GetRequiredService<Microsoft.Extensions.Logging.ILogger<SnippetsApiClient>>();
            var httpClient = CreateApiHttpClient(sp, baseUrl);
            return new SnippetsApiClient(httpClient, logger);
        });

        return services;
    }

    /// <summary>
    /// Adds a snippets API client configured for production environment.
    /// </summary>
    public static IServiceCollection AddProductionSnippetsApiClient(
        this IServiceCollection services)
    {
        return services.AddSnippetsApiClient("https://api.example");
    }

    /// <summary>
    /// Adds a snippets API client configured for development/test environment.
    /// </summary>
    public static IServiceCollection AddDevelopmentSnippetsApiClient(
        this IServiceCollection services)
    {
        return services.AddSnippetsApiClient("https://api-dev.example");
    }

    /// <summary>
    /// Adds a theory doc API client with the specified base URL.
    /// </summary>
    public static IServiceCollection AddTheoryDocApiClient(
        this IServiceCollection services,
        string baseUrl)
    {
        services.AddSingleton<ITheoryDocApiClient>(sp =>
        {
            var logger = sp.GetRequiredService<Microsoft.Extensions.Logging.ILogger<TheoryDocApiClient>>();
            var httpClient = CreateApiHttpClient(sp, baseUrl);
            return new TheoryDocApiClient(httpClient, logger);
        });

        return services;
    }

    /// <summary>
    /// Adds a theory doc API client configured for production environment.
    /// </summary>
    public static IServiceCollection AddProductionTheoryDocApiClient(
        this IServiceCollection services)
    {
        return services.AddTheoryDocApiClient("https://api.example");
    }

    /// <summary>
    /// Adds a theory doc API client configured for development/test environment.
    /// </summary>
    public static IServiceCollection AddDevelopmentTheoryDocApiClient(
        this IServiceCollection services)
    {
        return services.AddTheoryDocApiClient("https://api-dev.example");
    }

    /// <summary>
    /// Adds a readme API client with the specified base URL.
    /// </summary>
    public static IServiceCollection AddReadMeApiClient(
        this IServiceCollection services,
        string baseUrl)
    {
        services.AddSingleton<IReadMeApiClient>(sp =>
        {
            var logger = sp.GetRequiredService<Microsoft.Extensions.Logging.ILogger<ReadMeApiClient>>();
            var httpClient = CreateApiHttpClient(sp, baseUrl);
            return new ReadMeApiClient(httpClient, logger);
        });

        return services;
    }

    /// <summary>
    /// Adds a readme API client configured for production environment.
    /// </summary>
    public static IServiceCollection AddProductionReadMeApiClient(
        this IServiceCollection services)
    {
        return services.AddReadMeApiClient("https://api.example");
    }

    /// <summary>
    /// Adds a readme API client configured for development/test environment.
    /// </summary>
    public static IServiceCollection AddDevelopmentReadMeApiClient(
        this IServiceCollection services)
    {
        return services.AddReadMeApiClient("https://api-dev.example");
    }

    /// <summary>
    /// Adds a manifest API client with the specified base URL.
    /// </summary>
    public static IServiceCollection AddManifestApiClient(
        this IServiceCollection services,
        string baseUrl)
    {
        services.AddSingleton<IManifestApiClient>(sp =>
        {
            var logger = sp.GetRequiredService<Microsoft.Extensions.Logging.ILogger<ManifestApiClient>>();
            var httpClient = CreateApiHttpClient(sp, baseUrl);
            return new ManifestApiClient(httpClient, logger);
        });

        return services;
    }

    /// <summary>
    /// Adds a manifest API client configured for production environment.
    /// </summary>
    public static IServiceCollection AddProductionManifestApiClient(
        this IServiceCollection services)
    {
        return services.AddManifestApiClient("https://api.example");
    }

    /// <summary>
    /// Adds a manifest API client configured for development/test environment.
    /// </summary>
    public static IServiceCollection AddDevelopmentManifestApiClient(
        this IServiceCollection services)
    {
        return services.AddManifestApiClient("https://api-dev.example");
    }

    /// <summary>
    /// Adds all API clients configured for production.
    /// </summary>
    public static IServiceCollection AddProductionApiClients(
        this IServiceCollection services)
    {
        // The clients do not depend on each other, so order here carries no meaning. Calling this
        // together with AddDevelopmentApiClients registers each client twice, and whichever call
        // comes last decides the base URL for every client.
        services.AddProductionBlueprintApiClient();
        services.AddProductionFunctionDocApiClient();
        services.AddProductionLambdaApiClient();
        services.AddProductionTheoryDocApiClient();
        services.AddProductionReadMeApiClient();
        services.AddProductionTaxonomyApiClient();
        services.AddProductionSnippetsApiClient();
        services.AddProductionManifestApiClient();
        return services;
    }

    /// <summary>
    /// Adds all API clients configured for development.
    /// </summary>
    public static IServiceCollection AddDevelopmentApiClients(
        this IServiceCollection services)
    {
        // Must list the same eight clients as AddProductionApiClients, or the missing one cannot
        // be resolved in development.
        services.AddDevelopmentBlueprintApiClient();
        services.AddDevelopmentFunctionDocApiClient();
        services.AddDevelopmentLambdaApiClient();
        services.AddDevelopmentTheoryDocApiClient();
        services.AddDevelopmentReadMeApiClient();
        services.AddDevelopmentTaxonomyApiClient();
        services.AddDevelopmentSnippetsApiClient();
        services.AddDevelopmentManifestApiClient();
        return services;
    }
}
