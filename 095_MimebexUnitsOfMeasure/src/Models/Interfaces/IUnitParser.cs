/*
 * Contract for turning a unit string into a Unit, optionally naming and abbreviating the result.
 */
using Mimebex.UnitsOfMeasure.Models.Units;

namespace Mimebex.UnitsOfMeasure.Models.Interfaces
{
    public interface IUnitParser
    {
        Unit ParseUnit(string unitStr, string? resultUnitAbbreviation, string? resultUnitName, bool throwFormatException = false);
    }
}
