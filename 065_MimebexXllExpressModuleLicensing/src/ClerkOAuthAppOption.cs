/*
 * Mutable OAuth app settings, with endpoint URLs built by appending fixed paths to the authority.
 */
namespace Mimebex.XllExpress.Module.Licensing.Clerk.Contracts;

public sealed class ClerkOAuthAppOption
{
    public string? Authority { get; set; }
    public string? ClientId { get; set; }
    public string? Scope { get; set; }
    public string[]? CallbackHosts { get; set; }
    public string? OnSuccessRedirectUrl { get; set; }

    /// <summary>
    /// Trailing slashes are trimmed first, so an authority of "x/" gives "x/oauth/authorize"; a
    /// null Authority yields only "/oauth/authorize".
    /// </summary>
    public string AuthorizeEndpoint => Authority?.TrimEnd('/') + "/oauth/authorize";
    public string TokenEndpoint => Authority?.TrimEnd('/') + "/oauth/token";
    public string UserInfoEndpoint => Authority?.TrimEnd('/') + "/oauth/userinfo";
};
