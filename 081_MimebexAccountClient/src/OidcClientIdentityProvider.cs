/*
 * Runs the OIDC authorization code sign-in through Duende OidcClient, refreshes and revokes
 * tokens, and maps results into TokenBag. Interactive sign-in first binds a loopback HttpListener
 * on a free port in the config's range and uses its prefix as the redirect URI. It then gives the
 * client a LoopbackBrowser that opens the system browser and waits for the single redirect
 * request. Refresh builds a client with no redirect URI and no browser, and revocation posts to
 * the revocation endpoint from the discovery document. Every error result from login, refresh,
 * discovery or revocation becomes an InvalidOperationException carrying the server's error text.
 */
using System.Net;
using System.Text;
using Duende.IdentityModel.Client;
using Duende.IdentityModel.OidcClient;
using Duende.IdentityModel.OidcClient.Browser;
using Microsoft.Extensions.Logging;

namespace Mimebex.Account.Client;

/// <summary>
/// <see cref="IIdentityProvider"/> over Duende OidcClient: authorization code + PKCE against the
/// Clerk authority named by the well-known config, with the redirect caught on a loopback
/// listener inside the config's callback port range.
/// </summary>
internal sealed class OidcClientIdentityProvider : IIdentityProvider
{
    /// <summary>
    /// offline_access is the standard scope for requesting a refresh token; without one,
    /// RefreshToken is stored as an empty string.
    /// </summary>
    private const string Scope = "openid email profile offline_access";
    private readonly HttpClient _http;
    private readonly IBrowserLauncher _browser;
    private readonly ILogger<OidcClientIdentityProvider> _logger;

    public OidcClientIdentityProvider(HttpClient http, IBrowserLauncher browser, ILogger<OidcClientIdentityProvider> logger)
    {
        _http = http ?? throw new ArgumentNullException(nameof(http));
        _browser = browser ?? throw new ArgumentNullException(nameof(browser));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public async Task<TokenBag> SignInInteractiveAsync(WellKnownConfig config, CancellationToken ct)
    {
        // The listener must be bound before the client is built, because its prefix is the
        // redirect URI. It is disposed when this method returns.
        using var listener = StartListener(config);
        // The single prefix is localhost with the bound port and the normalized callback path, and
        // it is registered verbatim as the redirect URI.
        string redirectUri = listener.Prefixes.Single();

        var client = CreateClient(config, redirectUri, new LoopbackBrowser(_browser, listener));
        var result = await client.LoginAsync(new LoginRequest(), ct).ConfigureAwait(false);
        if (result.IsError)
        {
            // TrimEnd removes the trailing space left when the server sends no error description.
            throw new InvalidOperationException($"Sign-in failed: {result.Error} {result.ErrorDescription}".TrimEnd());
        }

        // Absent refresh and identity tokens become empty strings, and the expiration is converted
        // to a UTC DateTime.
        return new TokenBag(result.AccessToken, result.RefreshToken ?? string.Empty,
            result.IdentityToken ?? string.Empty, result.AccessTokenExpiration.UtcDateTime);
    }

    public async Task<TokenBag> RefreshAsync(WellKnownConfig config, string refreshToken, CancellationToken ct)
    {
        // Refreshing exchanges the refresh token at the token endpoint and opens no browser, so
        // the redirect URI is empty and the browser is null.
        var client = CreateClient(config, string.Empty, null);
        var result = await client.RefreshTokenAsync(refreshToken, cancellationToken: ct).ConfigureAwait(false);
        if (result.IsError)
        {
            throw new InvalidOperationException($"Token refresh failed: {result.Error} {result.ErrorDescription}".TrimEnd());
        }

        return new TokenBag(result.AccessToken, result.RefreshToken ?? string.Empty,
            result.IdentityToken ?? string.Empty, result.AccessTokenExpiration.UtcDateTime);
    }

    public async Task RevokeAsync(WellKnownConfig config, string accessToken, CancellationToken ct)
    {
        // The discovery document is fetched again on every revoke call; its failure throws before
        // anything is revoked.
        var disco = await _http.GetDiscoveryDocumentAsync(config.ClerkAuthority, ct).ConfigureAwait(false);
        if (disco.IsError) throw new InvalidOperationException($"Discovery failed: {disco.Error}");
        // An authority without a revocation endpoint is treated as success, with only a debug log.
        if (string.IsNullOrEmpty(disco.RevocationEndpoint))
        {
            _logger.LogDebug("Authority publishes no revocation endpoint; nothing to revoke.");
            return;
        }

        // The access token is revoked as a public client, sending only the client id with no
        // secret.
        var response = await _http.RevokeTokenAsync(new TokenRevocationRequest
        {
            Address = disco.RevocationEndpoint,
            ClientId = config.ClerkPublicClientId,
            Token = accessToken,
            TokenTypeHint = "access_token",
        }, ct).ConfigureAwait(false);
        if (response.IsError) throw new InvalidOperationException($"Revocation failed: {response.Error}");
    }

    /// <summary>
    /// LoadProfile false skips the userinfo call. The factory returns the shared HttpClient, so
    /// every OidcClient request goes through the injected client.
    /// </summary>
    private OidcClient CreateClient(WellKnownConfig config, string redirectUri, IBrowser? browser) => new(new OidcClientOptions
    {
        Authority = config.ClerkAuthority,
        ClientId = config.ClerkPublicClientId,
        Scope = Scope,
        RedirectUri = redirectUri,
        Browser = browser,
        LoadProfile = false,
        HttpClientFactory = _ => _http,
    });

    /// <summary>Listener on the first port of the inclusive [low, high] range that can be bound on localhost.</summary>
    private static HttpListener StartListener(WellKnownConfig config)
    {
        int[] range = config.CallbackPortRange;
        // The path is normalized so "callback", "/callback" and "/callback/" all become
        // "/callback/". HttpListener prefixes must end with '/'.
        string path = "/" + config.CallbackPath.Trim('/') + "/";
        // Both ends of the range are tried; if range[0] exceeds range[1], the loop never runs and
        // the method throws.
        for (int port = range[0]; port <= range[1]; port++)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://localhost:{port}{path}");
            try
            {
                // Start throws HttpListenerException when the port cannot be bound; that listener
                // is closed and the next port tried.
                listener.Start();
                return listener;
            }
            catch (HttpListenerException)
            {
                // In use; try the next one.
                listener.Close();
            }
        }
        throw new InvalidOperationException($"No free callback port in [{range[0]}, {range[1]}].");
    }

    /// <summary>
    /// Opens the authorize URL through the <see cref="IBrowserLauncher"/> and waits for the
    /// redirect on a loopback <see cref="HttpListener"/>.
    /// </summary>
    private sealed class LoopbackBrowser : IBrowser
    {
        private readonly IBrowserLauncher _launcher;
        private readonly HttpListener _listener;

        public LoopbackBrowser(IBrowserLauncher launcher, HttpListener listener)
        {
            _launcher = launcher;
            _listener = listener;
        }

        public async Task<BrowserResult> InvokeAsync(BrowserOptions options, CancellationToken ct = default)
        {
            // The browser is launched before listening starts, but the listener was already
            // started by StartListener, so an early redirect is not lost.
            var listener = _listener;
            await _launcher.LaunchAsync(options.StartUrl, ct).ConfigureAwait(false);

            using var timeout = CancellationTokenSource.CreateLinkedTokenSource(ct);
            // options.Timeout comes from OidcClient; the linked source also fires when the
            // caller's token is cancelled.
            timeout.CancelAfter(options.Timeout);
            // GetContextAsync takes no cancellation token, so stopping the listener is what makes
            // the wait end on timeout or cancellation.
            using var _ = timeout.Token.Register(listener.Stop);
            try
            {
                // Only the first request to the prefix is taken. Its full URL, including the query
                // with the authorization response, goes back for OidcClient to parse.
                var context = await listener.GetContextAsync().ConfigureAwait(false);
                byte[] page = Encoding.UTF8.GetBytes("<html><body>Sign-in complete. You can close this window.</body></html>");
                context.Response.ContentType = "text/html; charset=utf-8";
                await context.Response.OutputStream.WriteAsync(page, ct).ConfigureAwait(false);
                context.Response.Close();
                return new BrowserResult { ResultType = BrowserResultType.Success, Response = context.Request.Url!.ToString() };
            }
            catch (Exception) when (timeout.IsCancellationRequested)
            {
                // Only exceptions raised after the linked source fired land here. Caller
                // cancellation maps to UserCancel, anything else to Timeout; other exceptions
                // propagate.
                return new BrowserResult
                {
                    ResultType = ct.IsCancellationRequested ? BrowserResultType.UserCancel : BrowserResultType.Timeout,
                    Error = "Sign-in did not complete.",
                };
            }
        }
    }
}
