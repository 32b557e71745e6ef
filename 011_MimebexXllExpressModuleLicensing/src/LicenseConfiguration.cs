/*
 * Holds licensing settings in init-only properties; any object initializer must set the five
 * required members.
 */
namespace Mimebex.XllExpress.Module.Licensing.Contracts;

public sealed class LicenseConfiguration : ILicenseConfiguration
{
    public required string ProductSku { get; init; }

    public required string ProductDisplayName { get; init; }

    public required LicenseGatingMode GatingMode { get; init; }

    public required string AccountUrl { get; init; }

    public required string ProfileUrl { get; init; }

    /// <summary>
    /// The three optional settings below default to empty strings when left unset.
    /// </summary>
    public string AccountServerUrl { get; init; } = string.Empty;

    public string AccountProductId { get; init; } = string.Empty;

    public string SecureStoreServiceName { get; init; } = string.Empty;
}
