using System.Net.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Mimebex.Account.Client;

/// <summary>
/// DI helpers for hosts that already use <c>IHttpClientFactory</c> from
/// <c>Microsoft.Extensions.Http</c>. Lets a host one-line wire the Account Client
/// (registers typed clients, the platform
/// browser launcher, and the high-level <see cref="AccountClient"/> facade).
///
/// Hosts that don't want this convenience can keep using the bare
/// <see cref="AccountClient"/> constructor + their own HTTP client wiring.
/// </summary>
public static class Team76AccountClientServiceCollectionExtensions
{
    /// <summary>
    /// Registers the Account Client suite as singletons backed by typed
    /// <see cref="HttpClient"/>s. Host then resolves <see cref="AccountClient"/>
    /// from DI directly.
    ///
    /// Recommended host registration (one call):
    /// <code>
    /// services.AddTeam76AccountClient(o =>
    /// {
    ///     o.ServerUrl = "https://accounts.example";
    ///     o.ProductId = "t76";
    /// });
    /// </code>
    /// </summary>
    public static IServiceCollection AddTeam76AccountClient(
        this IServiceCollection services,
        Action<Team76AccountClientOptions> configure)
    {
        ArgumentNullException.ThrowIfNull(services);
        ArgumentNullException.ThrowIfNull(configure);

        // Options delegates accumulate. If this method is called twice, both delegates run in
        // registration order and the later one wins on shared properties.
        services.Configure(configure);

        // Typed clients so each subsystem can have its own HTTP configuration if
        // needed later.
        services.AddHttpClient<WellKnownConfigClient>();

        // The OIDC identity provider gets its own typed client too; it is exposed
        // on the IIdentityProvider abstraction below so DI consumers can swap it.
        services.AddHttpClient<OidcClientIdentityProvider>();

        // Browser launcher — try to register the stdout variant first
        // (daemon path, T76_BROWSER_LAUNCHER=stdout). Ignored by hosts that
        // supply their own launcher.
        if (string.Equals(Environment.GetEnvironmentVariable("T76_BROWSER_LAUNCHER"), "stdout",
            StringComparison.OrdinalIgnoreCase))
        {
            // The environment variable is read at registration time, not at resolve time. The
            // stdout launcher is added only when no IBrowserLauncher exists yet. Once it is added,
            // the DefaultBrowserLauncher TryAdd that follows is skipped.
            if (!services.Any(d => d.ServiceType == typeof(IBrowserLauncher)))
            {
                services.AddSingleton<IBrowserLauncher, StdoutBrowserLauncher>();
            }
        }
        // Default: existing DefaultBrowserLauncher unless host already registered one.
        services.TryAddSingleton<IBrowserLauncher, DefaultBrowserLauncher>();

        // IIdentityProvider — bind to the OIDC adapter as the default. Hosts that
        // need a different transport can re-register IIdentityProvider after this call.
        services.AddSingleton<IIdentityProvider>(sp => sp.GetRequiredService<OidcClientIdentityProvider>());

        // The high-level facade.
        services.AddSingleton<IAccountClient, AccountClient>();

        // TryAdd keeps a host's TimeProvider, such as a fake clock in tests.
        services.TryAddSingleton<TimeProvider>(TimeProvider.System);

        return services;
    }

    /// <summary>
    /// Variant that uses the lib's <see cref="InMemoryTokenStore"/> instead of whatever
    /// the host registered. Useful for tests + short-lived processes that shouldn't
    /// persist tokens.
    /// </summary>
    public static IServiceCollection AddTeam76AccountClientWithInMemoryTokenStore(
        this IServiceCollection services,
        Action<Team76AccountClientOptions> configure)
    {
        // The in-memory store is added only if no ISecureTokenStore is registered yet. A
        // registration made before this call wins.
        AddTeam76AccountClient(services, configure);
        services.TryAddSingleton<ISecureTokenStore, InMemoryTokenStore>();
        return services;
    }

    /// <summary>
    /// Registers the License Client, its options, the well-known config client and the
    /// default verification-key source. Existing registrations of the interfaces are kept.
    /// </summary>
    public static IServiceCollection AddLicenseClient(
        this IServiceCollection services,
        Action<LicenseClientOptions>? configure = null)
    {
        ArgumentNullException.ThrowIfNull(services);

        // The options are always registered, even when configure is null, so
        // IOptions<LicenseClientOptions> still resolves with defaults.
        services.AddOptions<LicenseClientOptions>().Configure(opts => configure?.Invoke(opts));
        services.AddHttpClient<LicenseClient>();
        // This is also registered by AddTeam76AccountClient, so calling both helpers registers it
        // twice.
        services.AddHttpClient<WellKnownConfigClient>();
        services.TryAddSingleton<ILicenseVerificationKeys, WellKnownLicenseVerificationKeys>();
        // AddHttpClient registers LicenseClient as transient. This singleton forwarding captures
        // the first instance, along with its HttpClient, for the container's lifetime.
        services.TryAddSingleton<ILicenseClient>(sp => sp.GetRequiredService<LicenseClient>());
        services.TryAddSingleton<TimeProvider>(TimeProvider.System);

        return services;
    }

    /// <summary>
    /// Registers the default access-token source and the <c>/api/me</c> backed user
    /// identity provider for the License Client, unless the host already registered them.
    /// </summary>
    public static IServiceCollection AddDefaultLicenseClientSeams(this IServiceCollection services)
    {
        ArgumentNullException.ThrowIfNull(services);

        // Skipped when the host already supplied an IAccessTokenSource.
        services.TryAddSingleton<IAccessTokenSource, AccountClientAccessTokenSource>();
        services.AddHttpClient<ApiMeUserIdentityProvider>();
        // Like ILicenseClient, this forwards to the typed client and keeps the first instance
        // resolved for the container's lifetime.
        services.TryAddSingleton<IUserIdentityProvider>(sp => sp.GetRequiredService<ApiMeUserIdentityProvider>());

        return services;
    }
}
