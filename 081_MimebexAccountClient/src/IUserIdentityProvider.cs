using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Mimebex.Account.Client;

/// <summary>
/// Narrow seam for a client that needs to name the authenticated user on its own —
/// verified email addresses in practice — without holding an
/// <see cref="IAccountClient"/>.
/// </summary>
public interface IUserIdentityProvider
{
    /// <summary>
    /// Returns the authenticated user's verified email addresses.
    /// </summary>
    Task<IReadOnlyList<string>> GetVerifiedEmailsAsync(CancellationToken ct = default);
}
