/*
 * Maps each registered base unit's abbreviation to a BaseQuantity. Each quantity is named by the
 * first category that lists the unit, falling back to the unit's own name, and takes an alias from
 * a fixed table. ByBaseUnit caches the map and builds it again only when the count of registered
 * units differs from the count at the last build. ForBaseUnit looks quantities up through that
 * cache.
 */
using System.Collections.Generic;
using System.Linq;
using Mimebex.UnitsOfMeasure.Models.Units;

namespace Mimebex.UnitsOfMeasure.Services;

/// <summary>
/// Read-only view of the registered <see cref="BaseQuantity"/> implementations.
/// </summary>
public static class QuantityRegistry
{
    /// <summary>
    /// Volatile so a reader outside the lock sees the finished dictionary reference.
    /// </summary>
    private static volatile IReadOnlyDictionary<string, BaseQuantity>? _byBaseUnit;
    /// <summary>
    /// Starts at -1, which never equals a count, so the first read always builds.
    /// </summary>
    private static int _builtFrom = -1;
    private static readonly object BuildLock = new();

    /// <summary>
    /// All registered quantities, keyed by base-unit abbreviation.
    /// </summary>
    public static IReadOnlyDictionary<string, BaseQuantity> ByBaseUnit
    {
        get
        {
            var size = UnitConverter.UnitRegistry.RegisteredUnits.Count;
            var built = _byBaseUnit;
            // Lock-free fast path; any mismatch falls through to the locked rebuild.
            if (built != null && _builtFrom == size)
            {
                return built;
            }

            lock (BuildLock)
            {
                // Checked again under the lock, since another thread may already have rebuilt for
                // this count.
                if (_byBaseUnit == null || _builtFrom != size)
                {
                    _byBaseUnit = Build();
                    _builtFrom = size;
                }
                return _byBaseUnit;
            }
        }
    }

    /// <summary>
    /// The <see cref="BaseQuantity"/> of a unit by its base abbreviation, or null when none is registered.
    /// </summary>
    /// <param name="baseUnitAbbreviation">The base-unit abbreviation.</param>
    /// <returns>The matching quantity, or null.</returns>
    public static BaseQuantity? ForBaseUnit(string? baseUnitAbbreviation) =>
        baseUnitAbbreviation != null && ByBaseUnit.TryGetValue(baseUnitAbbreviation, out var quantity)
            ? quantity
            : null;

    private static IReadOnlyDictionary<string, BaseQuantity> Build()
    {
        var categoryByAbbreviation = CategoryByAbbreviation();

        // Base units only; the first registration of an abbreviation wins.
        var byBaseUnit = new Dictionary<string, BaseQuantity>(System.StringComparer.Ordinal);
        foreach (var unit in UnitConverter.UnitRegistry.RegisteredUnits.Values.OfType<BaseUnit>())
        {
            if (byBaseUnit.ContainsKey(unit.Abbreviation))
            {
                continue;
            }

            // A unit that no category lists leaves category null, so the unit's Name is used
            // instead.
            categoryByAbbreviation.TryGetValue(unit.Abbreviation, out var category);
            Aliases.TryGetValue(unit.Abbreviation, out var alias);
            byBaseUnit[unit.Abbreviation] = new BaseQuantity(unit.Abbreviation, category ?? unit.Name, alias);
        }
        return byBaseUnit;
    }

    private static Dictionary<string, string> CategoryByAbbreviation()
    {
        var map = new Dictionary<string, string>(System.StringComparer.Ordinal);
        foreach (var (category, units) in UnitConverter.UnitRegistry.CategoryUnits)
        {
            foreach (var unit in units)
            {
                // Categories are scanned in CategoryUnits order, so the first category that lists
                // a base unit names it.
                if (unit is BaseUnit && !map.ContainsKey(unit.Abbreviation))
                {
                    map[unit.Abbreviation] = category;
                }
            }
        }

        return map;
    }

    /// <summary>
    /// Abbreviations missing from this table get a null alias.
    /// </summary>
    private static readonly Dictionary<string, string> Aliases = new(System.StringComparer.Ordinal)
    {
        ["1"] = "1",
        ["m"] = "L",
        ["kg"] = "M",
        ["s"] = "T",
        ["A"] = "I",
        ["mol"] = "N",
        ["cd"] = "J",
    };
}
