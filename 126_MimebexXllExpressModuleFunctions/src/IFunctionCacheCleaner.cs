namespace Mimebex.XllExpress.Module.Functions.Contracts;

/// <summary>
/// Allows external code (e.g. CommandsTAB) to request a cache clear
/// in the Functions module without depending on its implementation.
/// </summary>
public interface IFunctionCacheCleaner {
    /// <summary>
    /// Returns nothing, so callers get no report of what was cleared.
    /// </summary>
    void Clear();
}
