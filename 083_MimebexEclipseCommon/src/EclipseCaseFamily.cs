namespace Mimebex.Eclipse.Common;

/// <summary>
/// The result family of an ECLIPSE run.
/// </summary>
public enum EclipseCaseFamily
{
    /// <summary>
    /// Summary run: SMSPEC plus summary results.
    /// </summary>
    Summary,

    /// <summary>
    /// Grid run.
    /// </summary>
    Grid,
}
