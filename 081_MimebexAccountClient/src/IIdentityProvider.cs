using System.Threading;
using System.Threading.Tasks;

namespace Mimebex.Account.Client;

/// <summary>
/// Identity-provider seam. Account/product code sees only tokens, issuer, and expiry.
/// </summary>
internal interface IIdentityProvider
{
    /// <summary>
    /// Every call takes the validated WellKnownConfig, so providers hold no server settings of
    /// their own.
    /// </summary>
    Task<TokenBag> SignInInteractiveAsync(WellKnownConfig config, CancellationToken ct);
    Task<TokenBag> RefreshAsync(WellKnownConfig config, string refreshToken, CancellationToken ct);
    Task RevokeAsync(WellKnownConfig config, string accessToken, CancellationToken ct);
}
