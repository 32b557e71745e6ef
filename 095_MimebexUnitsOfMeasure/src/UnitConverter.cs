using System.Collections.Concurrent;
using Mimebex.UnitsOfMeasure.Exceptions;
using Mimebex.UnitsOfMeasure.Models.Interfaces;
using Mimebex.UnitsOfMeasure.Models.Units;
using Mimebex.UnitsOfMeasure.Services;
using Mimebex.UnitsOfMeasure.Utilities;

namespace Mimebex.UnitsOfMeasure;

/// <summary>
/// Entry point for unit look-up and value conversion over the embedded catalogue.
/// </summary>
public static class UnitConverter
{
    /// <summary>
    /// Strings already resolved, so a repeated look-up skips the parsers. Cleared when the
    /// resolution config changes; failures are not stored.
    /// </summary>
    private static readonly ConcurrentDictionary<string, Unit> ResolutionCache = new(StringComparer.Ordinal);

    /// <summary>
    /// Gets the registry of the catalogue units, loaded on first use.
    /// </summary>
    public static IUnitRegistry UnitRegistry => UnitConverterFactory.GetDefaultComposedUnitParser().UnitRegistry;

    /// <summary>
    /// Resolves a unit string: the catalogue spelling first, then its alternative spellings
    /// (<see cref="UnitNotation.Candidates(string?)"/>, e.g. "psia" or "m²").
    /// </summary>
    /// <param name="unitStr">The unit string.</param>
    /// <returns>The unit, or null when the string resolves to none.</returns>
    public static Unit? GetUnit(string? unitStr)
    {
        if (string.IsNullOrEmpty(unitStr))
            return null;

        if (ResolutionCache.TryGetValue(unitStr, out var cached))
            return cached;

        var parser = UnitConverterFactory.GetDefaultComposedUnitParser();
        var unit = parser.TryParseUnit(unitStr);
        if (unit == null)
        {
            foreach (var candidate in UnitNotation.Candidates(unitStr))
            {
                unit = parser.TryParseUnit(candidate);
                if (unit != null)
                    break;
            }
        }

        if (unit != null)
            ResolutionCache[unitStr] = unit;

        return unit;
    }

    /// <summary>
    /// Converts <paramref name="value"/> from one unit to another.
    /// </summary>
    /// <exception cref="InvalidUnitException">A unit string resolves to no unit.</exception>
    /// <exception cref="IncompatibleUnitsException">The units measure different quantities.</exception>
    public static double ConvertFromTo(this double value, string fromUnit, string toUnit)
    {
        var from = GetUnit(fromUnit) ?? throw new InvalidUnitException($"Unknown unit \"{fromUnit}\".");
        var to = GetUnit(toUnit) ?? throw new InvalidUnitException($"Unknown unit \"{toUnit}\".");

        var transformation = from.GetTransformationTo(to)
            ?? throw new IncompatibleUnitsException($"Cannot convert {fromUnit} to {toUnit}.");

        return transformation.Transform(value);
    }

    /// <summary>
    /// Converts <paramref name="value"/> from one unit to another; same as
    /// <see cref="ConvertFromTo"/>.
    /// </summary>
    public static double Conversion(double value, string fromUnit, string toUnit)
    {
        return ConvertFromTo(value, fromUnit, toUnit);
    }

    /// <summary>
    /// Forgets every resolved string, so the next look-ups follow the current config.
    /// </summary>
    internal static void ClearResolutionCache()
    {
        ResolutionCache.Clear();
    }
}
