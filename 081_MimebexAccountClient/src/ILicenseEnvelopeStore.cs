using System.Threading;
using System.Threading.Tasks;
using Mimebex.Licensing.Contracts;

namespace Mimebex.Account.Client;

/// <summary>
/// Caches the signed license envelope so the client can render without contacting the server.
/// </summary>
public interface ILicenseEnvelopeStore
{
    Task<LicenseEnvelope?> LoadAsync(CancellationToken ct = default);
    /// <summary>
    /// The envelope is nullable here, and LoadAsync may return null when nothing is cached.
    /// </summary>
    Task SaveAsync(LicenseEnvelope? envelope, CancellationToken ct = default);
}
