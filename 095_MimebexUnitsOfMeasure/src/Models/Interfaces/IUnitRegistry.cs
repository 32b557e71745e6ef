/*
 * Contract exposing units keyed by string, plus lists of units grouped under string category keys.
 */
using System.Collections.Generic;
using Mimebex.UnitsOfMeasure.Models.Units;

namespace Mimebex.UnitsOfMeasure.Models.Interfaces
{
    public interface IUnitRegistry
    {
        IDictionary<string, Unit> RegisteredUnits { get; }
        IDictionary<string, List<Unit>> CategoryUnits { get; }
    }
}
