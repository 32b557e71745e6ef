using System;
using System.Threading;
using System.Threading.Tasks;

namespace Mimebex.Account.Client;

/// <summary>
/// Portable account/sign-in façade. Knows how to discover a Mimebex server's well-known
/// config, run an OIDC interactive sign-in against it, persist tokens via secure storage,
/// keep them fresh, and revoke them on sign-out. Everything Clerk- and OIDC-shaped stays
/// behind this interface — product code asks for "the user," "is signed in?," or "give me
/// a fresh access token to call my server."
/// </summary>
public interface IAccountClient
{
    /// <summary>True when a non-expired access token is available (silent refresh counts).</summary>
    bool IsSignedIn { get; }

    /// <summary>
    /// Raised with no event data. Handlers read IsSignedIn or GetUserEmail to learn the new state.
    /// </summary>
    event EventHandler? SignedIn;
    /// <summary>
    /// Per the SignOutAsync contract, this is raised after revocation and deletion of the stored
    /// tokens.
    /// </summary>
    event EventHandler? SignedOut;

    /// <summary>
    /// Reads well-known config, validates it, and restores any cached token. Must be
    /// awaited before <see cref="SignInAsync"/> or <see cref="GetAccessTokenAsync"/>.
    /// </summary>
    /// <exception cref="InvalidOperationException">
    /// Well-known config is missing required fields.
    /// </exception>
    Task InitializeAsync(CancellationToken ct = default);

    /// <summary>Drive the OIDC sign-in (browser launch + loopback callback + token exchange).</summary>
    Task SignInAsync(CancellationToken ct = default);

    /// <summary>
    /// Exchange an API key for tokens, bypassing browser sign-in. Intended for headless
    /// clients where the browser flow is unavailable.
    /// </summary>
    Task SignInWithApiKeyAsync(string apiKey, CancellationToken ct = default);

    /// <summary>Revoke against Clerk, delete stored tokens, raise <see cref="SignedOut"/>.</summary>
    Task SignOutAsync(CancellationToken ct = default);

    /// <summary>
    /// Returns the stored access token, silently refreshing near expiry.
    /// </summary>
    Task<string> GetAccessTokenAsync(CancellationToken ct = default);

    /// <summary>Email claim from the stored id_token, or empty when signed out.</summary>
    string GetUserEmail();
}
