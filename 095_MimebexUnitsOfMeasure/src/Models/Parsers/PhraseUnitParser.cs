/*
 * Parses a unit string by first asking the registry-backed parser for the whole string. Only when
 * that fails and the configuration allows it is the string read as a number followed by one
 * registered unit. A phrase like "2 m" becomes a scaled unit over meters with factor 2 and offset
 * 0, under the abbreviation and name the caller passes. Each failure path either returns null or
 * throws, as throwException chooses.
 */
using System;
using System.Globalization;
using Mimebex.UnitsOfMeasure.Models.Interfaces;
using Mimebex.UnitsOfMeasure.Models.Units;
using Mimebex.UnitsOfMeasure.Services;

namespace Mimebex.UnitsOfMeasure.Models.Parsers;

public class PhraseUnitParser : IUnitParser
{
    private readonly RegisteredUnitParser _registeredUnitParser;
    private readonly UnitResolutionConfig _config;

    /// <summary>
    /// Creates a phrase parser that resolves both the whole phrase and (when enabled) its
    /// constituent parts through one shared registry instance.
    /// </summary>
    public PhraseUnitParser(IUnitRegistry unitRegistry)
        : this(unitRegistry, null)
    {
    }

    public PhraseUnitParser(IUnitRegistry unitRegistry, UnitResolutionConfig? config)
    {
        if (unitRegistry == null)
            throw new ArgumentNullException(nameof(unitRegistry));

        _registeredUnitParser = new RegisteredUnitParser(unitRegistry);
        // A null config falls back to UnitResolutionConfig.Current, read once here.
        _config = config ?? UnitResolutionConfig.Current;
    }

    public Unit? ParseUnit(string unitStr, string resultUnitAbbreviation, string resultUnitName, bool throwException)
    {
        if (unitStr == null)
            throw new ArgumentNullException(nameof(unitStr));

        // The whole phrase first: a registered thing like "kg ft / s" maps as-is.
        var whole = _registeredUnitParser.ParseUnit(unitStr, false);
        if (whole != null)
            return whole;

        if (!_config.AllowPhraseSynthesis)
        {
            return UnitParserExtension.ReturnNullOrThrowFormatException(
                "\"" + unitStr + "\" is not a registered unit, and phrase synthesis is disabled. " +
                "Use the abbreviation the registry declares, or register this one.", throwException);
        }

        // "2 m" is not declared in the registry: synthesise it as a scaled
        // extension of the registered unit.
        var trimmed = unitStr.AsSpan().Trim(' ');
        // Only the first space splits: "2 m" gives head "2" and tail "m", while "m" alone has no
        // space and fails here.
        var splitIndex = trimmed.IndexOf(' ');
        if (splitIndex < 0)
        {
            return UnitParserExtension.ReturnNullOrThrowFormatException(null, throwException);
        }

        var head = trimmed.Slice(0, splitIndex);
        var tail = trimmed.Slice(splitIndex + 1).Trim(' ');
        // A tail that still holds a space, as in "2 kg m", is rejected rather than read as several
        // units.
        if (tail.Length == 0 || tail.IndexOf(' ') >= 0)
        {
            return UnitParserExtension.ReturnNullOrThrowFormatException(null, throwException);
        }

        var innerUnit = _registeredUnitParser.ParseUnit(tail, throwException);
        if (innerUnit == null)
            return null;

        try
        {
            var amount = double.Parse(head, NumberStyles.Float, CultureInfo.InvariantCulture);
            // A zero amount yields the dimensionless base unit instead of a unit scaled by 0.
            if (amount == 0d)
                return BaseUnit.Dimensionless;

            return new ScaledShiftedUnit(resultUnitAbbreviation, resultUnitName, innerUnit, amount, 0d);
        }
        catch (FormatException formatException)
        {
            // double.Parse throws FormatException for a head like "two"; that goes through the
            // same null-or-throw choice.
            return UnitParserExtension.ReturnNullOrThrowFormatException(null, formatException, throwException);
        }
    }
}
