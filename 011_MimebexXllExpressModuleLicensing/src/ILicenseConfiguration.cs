/*
 * Exposes read-only licensing settings: product identity, gating mode, account and profile URLs,
 * account server details and a secure store name.
 */
namespace Mimebex.XllExpress.Module.Licensing.Contracts;

public interface ILicenseConfiguration
{
    string ProductSku { get; }

    string ProductDisplayName { get; }

    LicenseGatingMode GatingMode { get; }

    string AccountUrl { get; }

    string ProfileUrl { get; }

    string AccountServerUrl { get; }

    string AccountProductId { get; }

    string SecureStoreServiceName { get; }
}
