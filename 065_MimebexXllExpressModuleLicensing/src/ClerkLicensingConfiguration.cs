/*
 * Holds licensing settings that must all be set when the object is created and cannot change
 * afterwards.
 */
namespace Mimebex.XllExpress.Module.Licensing.Clerk.Contracts;

public sealed class ClerkLicensingConfiguration : IClerkLicensingConfiguration
{
    public required ClerkOAuthAppOption OAuthApp { get; init; }
    public required string ProductSku { get; init; }
    public required string TokenKey { get; init; }
}
