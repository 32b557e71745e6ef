namespace Mimebex.UnitsOfMeasure.Services;

using Mimebex.UnitsOfMeasure.Models.Interfaces;
using Mimebex.UnitsOfMeasure.Models.Units;

/// <summary>
/// Extension class to supply methods for <see cref="IUnitParser"/>.
/// </summary>
public static class UnitParserExtension
{
    /// <summary>
    /// Returns <b>null</b> or throws a <see cref="FormatException"/> with the specified <b>exceptionMessage</b>, depending on the flag <b>throwFormatExeption</b>.
    /// </summary>
    /// <param name="exceptionMessage">Format exception message.</param>
    /// <param name="innerException">The inner exception that is the cause of the current FormatException exception.</param>
    /// <param name="throwFormatException">If <b>true</b> we should throw that format exception, otherwise return null.</param>
    /// <returns>Returns <b>null</b> or throws a format exception, depending on the flag <b>throwFormatExeption</b>.</returns>
    /// <exception cref="FormatException">Throws the correspondent format exception, if <b>throwFormatException</b> is <b>true</b>.</exception>
    public static Unit? ReturnNullOrThrowFormatException(
        string exceptionMessage,
        Exception? innerException,
        bool throwFormatException)
    {
        // Shared exit point for parse failures, so one flag decides between throwing and returning
        // null.
        if (throwFormatException)
        {
            // innerException may be null.
            throw new FormatException(exceptionMessage, innerException);
        }

        return null;
    }

    /// <summary>
    /// Returns <b>null</b> or throws a <see cref="FormatException"/> with the specified <b>exceptionMessage</b>, depending on the flag <b>throwException</b>.
    /// </summary>
    /// <param name="exceptionMessage">Format exception message.</param>
    /// <param name="throwException">If <b>true</b> we should throw that format exception, otherwise return null.</param>
    /// <returns>Returns <b>null</b> or throws a format exception, depending on the flag <b>throwException</b>.</returns>
    /// <exception cref="FormatException">Throws the correspondent format exception, if <b>throwException</b> is <b>true</b>.</exception>
    public static Unit? ReturnNullOrThrowFormatException(
        string exceptionMessage,
        bool throwException)
    {
        return ReturnNullOrThrowFormatException(exceptionMessage, innerException: null, throwException);
    }

    /// <summary>
    /// Parses the provided unit string of a unit and returns the parsed unit.
    /// </summary>
    /// <param name="parser"><see cref="IUnitParser"/> that needs to be extended.</param>
    /// <param name="unitStr">The unit string.</param>
    /// <returns>Returns the parsed <see cref="Unit"/>.</returns>
    /// <exception cref="FormatException">Thrown when the value has an invalid or unkown format.</exception>
    /// <exception cref="ArgumentNullException">Thrown if <paramref name="parser"/> or <paramref name="unitStr"/> is <b>null</b>.</exception>
    public static Unit ParseUnit(
        this IUnitParser parser,
        string unitStr)
    {
        // Passes true so a failure surfaces as a FormatException rather than a null result. No
        // result abbreviation or name is given.
        return parser.ParseUnit(unitStr, null, null, true)!;
    }

    /// <summary>
    /// Tries to parse the provided unit string of a unit and returns the parsed unit or <b>null</b> if the parsing attempt has failed.
    /// </summary>
    /// <param name="parser"><see cref="IUnitParser"/> that needs to be extended.</param>
    /// <param name="unitStr">The unit string.</param>
    /// <returns>Returns the parsed <see cref="Unit"/>.</returns>
    public static Unit? TryParseUnit(
        this IUnitParser parser,
        string unitStr)
    {
        // The input string also becomes the abbreviation and name of any unit the parser creates.
        // For example, "kg/m3" yields a unit with abbreviation "kg/m3" and name "kg/m3".
        return parser.TryParse(unitStr, unitStr, unitStr);
    }

    /// <summary>
    /// Tries to parse the provided unit string of a unit and returns the parsed unit or <b>null</b> if the parsing attempt has failed.
    /// </summary>
    /// <param name="parser"><see cref="IUnitParser"/> that needs to be extended.</param>
    /// <param name="unitStr">The unit string.</param>
    /// <param name="resultUnitAbbreviation">The resulting unit abbreviation (in the case the unit is created by the parser ).</param>
    /// <param name="resultUnitName">The resulting unit name (in the case the unit is created by the parser ).</param>
    /// <returns>Returns the parsed <see cref="Unit"/>.</returns>
    public static Unit? TryParseUnit(
        this IUnitParser parser,
        string unitStr,
        string? resultUnitAbbreviation,
        string? resultUnitName)
    {
        return parser.TryParse(unitStr, resultUnitAbbreviation, resultUnitName);
    }

    private static Unit? TryParse(
        this IUnitParser parser,
        string unitStr,
        string? resultUnitAbbreviation,
        string? resultUnitName)
    {
        // Passing false makes a failure return null instead of throwing.
        return parser.ParseUnit(unitStr, resultUnitAbbreviation, resultUnitName, false);
    }
}
