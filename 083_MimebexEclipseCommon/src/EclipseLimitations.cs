namespace Mimebex.Eclipse.Common;

/// <summary>
/// Known ECLIPSE limitations on file names.
/// </summary>
public static class EclipseLimitations
{
    /// <summary>
    /// Characters a file name must not contain to be written as one unquoted field.
    /// </summary>
    public static readonly char[] UnsupportedFileNameChars = [' '];
}
