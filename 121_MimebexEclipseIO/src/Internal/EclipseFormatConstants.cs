namespace Mimebex.Eclipse.IO.Internal;

/// <summary>
/// Type codes, element sizes and block lengths of the ECLIPSE file format. Binary data is
/// written in blocks of at most 1000 numeric or 105 character elements.
/// </summary>
public static class EclipseFormatConstants
{
    public const int MaxNumericElementsPerBlock = 1000;

    public const int MaxCharElementsPerBlock = 105;

    /// <summary>Reads a type code such as "INTE"; an unknown code is invalid data.</summary>
    public static EclipseArrayType ParseTypeCode(string typeCode) => typeCode?.Trim() switch
    {
        "INTE" => EclipseArrayType.INTE,
        "REAL" => EclipseArrayType.REAL,
        "DOUB" => EclipseArrayType.DOUB,
        "LOGI" => EclipseArrayType.LOGI,
        "CHAR" => EclipseArrayType.CHAR,
        "MESS" => EclipseArrayType.MESS,
        _ => throw new InvalidDataException($"Unknown array type code '{typeCode}'"),
    };

    public static string GetTypeCode(EclipseArrayType arrayType) => arrayType.ToString();

    /// <summary>Bytes per element: 4 for INTE, REAL and LOGI, 8 for DOUB and CHAR, 0 for MESS.</summary>
    public static int GetElementSize(EclipseArrayType arrayType) => arrayType switch
    {
        EclipseArrayType.DOUB or EclipseArrayType.CHAR => 8,
        EclipseArrayType.MESS => 0,
        _ => 4,
    };

    public static int GetMaxElementsPerBlock(EclipseArrayType arrayType) => arrayType switch
    {
        EclipseArrayType.CHAR => MaxCharElementsPerBlock,
        EclipseArrayType.MESS => 0,
        _ => MaxNumericElementsPerBlock,
    };
}
