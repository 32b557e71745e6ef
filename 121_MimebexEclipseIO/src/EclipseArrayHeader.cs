namespace Mimebex.Eclipse.IO;

/// <summary>
/// The element type of an ECLIPSE array, named by the four-character type code of its header.
/// </summary>
public enum EclipseArrayType
{
    INTE,
    REAL,
    DOUB,
    LOGI,
    CHAR,

    /// <summary>A marker with no data.</summary>
    MESS,
}

/// <summary>
/// One array header of an ECLIPSE file: keyword, element count, type, and where its data starts
/// (the first block marker of a binary file, or the first value of a formatted one).
/// </summary>
public sealed record EclipseArrayHeader(
    string Keyword,
    long Count,
    EclipseArrayType ArrayType,
    int ElementSize,
    long DataPosition);
