namespace Mimebex.XllExpress.DataSources;

/// <summary>Supplies the content host's manifest of content hashes, keyed by manifest key.</summary>
public interface IContentManifestProvider
{
    /// <summary>Retrieves the current content hashes from the content manifest.</summary>
    Task<IReadOnlyDictionary<string, string>> GetManifestHashesAsync(CancellationToken cancellationToken = default);
}
