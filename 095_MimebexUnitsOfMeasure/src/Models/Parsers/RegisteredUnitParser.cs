using Mimebex.UnitsOfMeasure.Models.Interfaces;
using Mimebex.UnitsOfMeasure.Models.Units;
using Mimebex.UnitsOfMeasure.Services;

namespace Mimebex.UnitsOfMeasure.Models.Parsers;

/// <summary>
/// Resolves a string only when the registry holds it as an abbreviation, exactly as spelled. It
/// creates no unit, so the result abbreviation and name are not used.
/// </summary>
public class RegisteredUnitParser : IUnitParser
{
    private readonly IUnitRegistry _unitRegistry;

    public RegisteredUnitParser(IUnitRegistry unitRegistry)
    {
        _unitRegistry = unitRegistry ?? throw new ArgumentNullException(nameof(unitRegistry));
    }

    public Unit? ParseUnit(string unitStr, bool throwException)
    {
        if (unitStr == null)
            throw new ArgumentNullException(nameof(unitStr));

        if (_unitRegistry.RegisteredUnits.TryGetValue(unitStr, out var unit))
            return unit;

        return UnitParserExtension.ReturnNullOrThrowFormatException(
            "\"" + unitStr + "\" is not a registered unit.", throwException);
    }

    public Unit? ParseUnit(ReadOnlySpan<char> unitStr, bool throwException)
    {
        return ParseUnit(unitStr.ToString(), throwException);
    }

    public Unit? ParseUnit(string unitStr, string? resultUnitAbbreviation, string? resultUnitName, bool throwFormatException = false)
    {
        return ParseUnit(unitStr, throwFormatException);
    }
}
