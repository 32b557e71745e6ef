namespace Mimebex.XllExpress.DataSources;

/// <summary>
/// Default <see cref="ICachePathProvider"/>. Resolves cache files under a "cache" directory inside
/// the host's installation directory, creating that directory on use.
/// </summary>
/// <param name="installDirectory">The directory all downloaded content caches live under.</param>
public sealed class AppCachePathProvider(string installDirectory) : ICachePathProvider
{
    public string GetCacheFilePath(string fileName)
    {
        string cacheDir = Path.Combine(installDirectory, "cache");
        // Created on every call, so a cache directory removed while the add-in runs is recreated
        // before the next write.
        Directory.CreateDirectory(cacheDir);
        return Path.Combine(cacheDir, fileName);
    }
}
