using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;

namespace Mimebex.Account.Client;

/// <summary>
/// Narrow resolver the license client calls to find the public key for a <c>kid</c> it
/// didn't see at startup.
/// </summary>
public interface ILicenseVerificationKeys
{
    /// <summary>
    /// Returns null when no public key is known for the kid.
    /// </summary>
    Task<ECDsa?> ResolveAsync(string kid, CancellationToken ct);
}
