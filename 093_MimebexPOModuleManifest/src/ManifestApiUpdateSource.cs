namespace Mimebex.PO.Module.Manifest;

using Mimebex.PO.Web.Api.Client;
using Mimebex.XllExpress.Module.Updates.Contracts;

/// <summary>
/// Adapter: surfaces PO's manifest-driven addin version through the
/// XllExpress <see cref="IUpdateManifestSource"/> abstraction so the
/// update module's prompt path doesn't need to know about the
/// manifest.
/// </summary>
public sealed class ManifestApiUpdateSource : IUpdateManifestSource
{
    private readonly IManifestApiClient _client;

    public ManifestApiUpdateSource(IManifestApiClient client)
    {
        _client = client;
    }

    public async Task<UpdateInfo?> GetLatestAsync(CancellationToken ct = default)
    {
        // Fetch failures are not caught here, so they reach the update prompt's caller, unlike in
        // PoManifestProvider.
        var response = await _client.GetManifestAsync(ct).ConfigureAwait(false);
        var addin = response?.GetLatestAddinRelease();
        // A null response and a manifest without an add-in release both mean "no update info".
        if (addin is null)
        {
            return null;
        }

        return new UpdateInfo
        {
            Version = addin.Version,
            PublishedAt = addin.PublishedAt,
            DownloadUrl = addin.DownloadUrl,
            ReleaseNotesUrl = addin.ReleaseNotesUrl,
            Channel = addin.Channel
        };
    }
}
