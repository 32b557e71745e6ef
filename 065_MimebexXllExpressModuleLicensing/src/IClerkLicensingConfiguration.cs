/*
 * Read-only view of the OAuth app options, product SKU and token key.
 */
namespace Mimebex.XllExpress.Module.Licensing.Clerk.Contracts;

public interface IClerkLicensingConfiguration
{
    ClerkOAuthAppOption OAuthApp { get; }
    string ProductSku { get; }
    string TokenKey { get; }
}
