using Mimebex.UnitsOfMeasure.Models.Interfaces;
using Mimebex.UnitsOfMeasure.Models.Units;
namespace Mimebex.UnitsOfMeasure.Models
{
    /// <summary>
    /// Unit registry.
    /// </summary>
    public class UnitRegistry : IUnitRegistry
    {
        /// <summary>
        /// Gets the Dictionary of registered units. The key (string) is the abbreviation of the unit.
        /// </summary>
        public IDictionary<string, Unit> RegisteredUnits { get; }

        /// <summary>
        /// Gets a Dictionary of registered units by category of unit.
        /// </summary>
        public IDictionary<string, List<Unit>> CategoryUnits { get; }

        /// <summary>
        /// Creates a new instance of a unit registry.
        /// </summary>
        public UnitRegistry()
        {
            // "1" maps to the shared Dimensionless instance before any catalogue is loaded. A
            // catalogue unit with Abbr "1" would replace it.
            RegisteredUnits = new Dictionary<string, Unit>
            {
                ["1"] = BaseUnit.Dimensionless
            };
            // Empty until LoadTo fills it, one entry per category element.
            CategoryUnits = new Dictionary<string, List<Unit>>();
        }
    }
}
