using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Mimebex.SecureStorage;

namespace Mimebex.Account.Client;

/// <summary>
/// DI helpers that wire the t76 SecureStorage lib
/// as the production token + license envelope backends for the Account Client.
/// Hosts that don't want the lib can still register their own
/// <see cref="ISecureTokenStore"/> via the bare <see cref="Team76AccountClientServiceCollectionExtensions.AddTeam76AccountClient"/>
/// and keep managing storage themselves.
/// </summary>
public static class Team76AccountClientSecureStorageExtensions
{
    /// <summary>
    /// Adds <see cref="SecureStorageTokenStore"/> as the production <see cref="ISecureTokenStore"/>
    /// and registers <see cref="SecureStorageOptions"/> + <see cref="ISecureStore"/> from the lib.
    /// Call once on the host's service collection, then register the rest of the Account Client
    /// via <see cref="Team76AccountClientServiceCollectionExtensions.AddTeam76AccountClient"/>.
    /// </summary>
    /// <remarks>
    /// Uses <see cref="ServiceCollectionDescriptorExtensions.TryAddSingleton{TService, TImplementation}(IServiceCollection)"/>
    /// so a host can register its own <see cref="ISecureTokenStore"/> BEFORE calling this without
    /// being overridden.
    /// </remarks>
    public static IServiceCollection AddSecureTokenStore(
        this IServiceCollection services,
        Action<SecureStorageOptions>? configure = null)
    {
        ArgumentNullException.ThrowIfNull(services);
        // Each of the store helpers registers the lib itself, so either one works when called on
        // its own.
        services.AddTeam76SecureStorage(configure);
        // TryAdd leaves a host's earlier ISecureTokenStore registration in place. A registration
        // made after this call is not affected by it either.
        services.TryAddSingleton<ISecureTokenStore, SecureStorageTokenStore>();
        return services;
    }

    /// <summary>
    /// Adds <see cref="SecureStorageLicenseEnvelopeStore"/> as the production
    /// <see cref="ILicenseEnvelopeStore"/>. Same prerequisites as
    /// <see cref="AddSecureTokenStore"/> — call after the lib is wired (or alongside,
    /// since both extension methods are idempotent on the lib's DI).
    /// </summary>
    public static IServiceCollection AddSecureLicenseEnvelopeStore(
        this IServiceCollection services,
        Action<SecureStorageOptions>? configure = null)
    {
        ArgumentNullException.ThrowIfNull(services);
        // Repeats the lib registration so this helper also works without AddSecureTokenStore.
        services.AddTeam76SecureStorage(configure);
        // TryAdd keeps any ILicenseEnvelopeStore the host registered before this call.
        services.TryAddSingleton<ILicenseEnvelopeStore, SecureStorageLicenseEnvelopeStore>();
        return services;
    }

    /// <summary>
    /// Convenience: registers BOTH the token and license-envelope stores backed by the
    /// lib, sharing one <see cref="SecureStorageOptions"/> configuration. Most production
    /// Account-Client hosts will want this single call.
    /// </summary>
    public static IServiceCollection AddTeam76AccountClientSecureStorage(
        this IServiceCollection services,
        Action<SecureStorageOptions>? configure = null)
    {
        ArgumentNullException.ThrowIfNull(services);
        services.AddSecureTokenStore(configure);
        // No configure delegate is passed here, so the host's delegate is handed to the lib once,
        // through AddSecureTokenStore.
        services.AddSecureLicenseEnvelopeStore();
        return services;
    }
}
