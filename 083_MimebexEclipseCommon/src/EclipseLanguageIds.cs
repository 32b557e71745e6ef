namespace Mimebex.Eclipse.Common;

/// <summary>
/// Language identifiers a file is scoped to.
/// </summary>
public static class EclipseLanguageIds
{
    /// <summary>
    /// The file is in the ECLIPSE language.
    /// </summary>
    public const string Eclipse = "Eclipse";
}
