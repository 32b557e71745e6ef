/*
 * Answers unit queries by reading the static unit registry and hands conversions to the library;
 * it holds no state of its own.
 */
using Mimebex.UnitsOfMeasure;
using Mimebex.UnitsOfMeasure.Models.Units;

namespace Mimebex.PO.Module.UnitConverter.Services;

/// <summary>
/// Implements <see cref="IUnitProvider"/> using the UnitsOfMeasure library.
/// </summary>
public class UnitConverterProvider : IUnitProvider
{
    public IEnumerable<string> GetAllAbbreviations()
    {
        return Mimebex.UnitsOfMeasure.UnitConverter.UnitRegistry.RegisteredUnits.Select(u => u.Key);
    }

    public string GetUnitName(string abbreviation)
    {
        // Falls back to the abbreviation itself when the lookup or its name is null.
        return Mimebex.UnitsOfMeasure.UnitConverter.GetUnit(abbreviation)?.Name ?? abbreviation;
    }

    public IEnumerable<string> GetCategories()
    {
        // Category keys are sorted with the default string comparer.
        return Mimebex.UnitsOfMeasure.UnitConverter.UnitRegistry.CategoryUnits.Keys.OrderBy(k => k);
    }

    public string GetCategory(string abbreviation)
    {
        // Scans categories in turn; the first one holding a unit with a matching abbreviation
        // wins.
        foreach (var (category, units) in Mimebex.UnitsOfMeasure.UnitConverter.UnitRegistry.CategoryUnits)
        {
            if (units.Any(u => u.Abbreviation == abbreviation))
                return category;
        }
        // Unregistered abbreviations fall into the catch-all "other" category.
        return "other";
    }

    public double Convert(double value, string fromUnit, string toUnit)
    {
        return Mimebex.UnitsOfMeasure.UnitConverter.Conversion(value, fromUnit, toUnit);
    }

    public IEnumerable<string> GetUnitsInCategory(string category)
    {
        if (Mimebex.UnitsOfMeasure.UnitConverter.UnitRegistry.CategoryUnits.TryGetValue(category, out var units))
            return units.Select(u => u.Abbreviation);

        // An unknown category yields an empty sequence rather than null.
        return [];
    }
}
