using Mimebex.UnitsOfMeasure.Models.Units;

namespace Mimebex.PO.Module.UnitConverter.Services;

/// <summary>
/// Abstraction over unit conversion operations for testability.
/// </summary>
public interface IUnitProvider
{
    /// <summary>
    /// Gets all available unit abbreviations.
    /// </summary>
    IEnumerable<string> GetAllAbbreviations();

    /// <summary>
    /// Gets the friendly name for a unit abbreviation.
    /// </summary>
    string GetUnitName(string abbreviation);

    /// <summary>
    /// Gets all available category keys.
    /// </summary>
    IEnumerable<string> GetCategories();

    /// <summary>
    /// Gets the category for a unit abbreviation.
    /// </summary>
    string GetCategory(string abbreviation);

    /// <summary>
    /// Converts a value from one unit to another.
    /// </summary>
    double Convert(double value, string fromUnit, string toUnit);

    /// <summary>
    /// Gets all unit abbreviations in a given category.
    /// </summary>
    IEnumerable<string> GetUnitsInCategory(string category);
}
