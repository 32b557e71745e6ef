using System.Threading;
using System.Threading.Tasks;

namespace Mimebex.Account.Client;

/// <summary>
/// Opens a URL in the user's default browser.
/// </summary>
public interface IBrowserLauncher
{
    /// <summary>Open <paramref name="url"/> in the user agent's default browser.</summary>
    Task LaunchAsync(string url, CancellationToken ct = default);
}
