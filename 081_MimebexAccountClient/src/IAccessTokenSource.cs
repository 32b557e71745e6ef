using System.Threading;
using System.Threading.Tasks;

namespace Mimebex.Account.Client;

/// <summary>
/// Narrow contract for "give me a fresh access token to call a Mimebex server."
/// Product code that just needs a bearer token for outbound HTTP should depend on
/// this interface, not on the full account client.
/// </summary>
public interface IAccessTokenSource
{
    /// <summary>
    /// Same signature as IAccountClient.GetAccessTokenAsync, so one implementation can serve both
    /// contracts.
    /// </summary>
    Task<string> GetAccessTokenAsync(CancellationToken ct = default);
}
