namespace Mimebex.XllExpress.DataSources;

/// <summary>Resolves where a downloaded content cache file is stored.</summary>
public interface ICachePathProvider
{
    /// <summary>Returns the full path for the cache file with the given name.</summary>
    string GetCacheFilePath(string fileName);
}
