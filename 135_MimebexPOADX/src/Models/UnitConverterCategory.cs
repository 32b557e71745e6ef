using System.Collections.Generic;

namespace Mimebex.PO.ADX.Models
{
    /// <summary>
    /// Represents a category of a unit.
    /// </summary>
    public class UnitConverterCategory
    {
        /// <summary>
        /// Gets the category name.
        /// </summary>
        public string CategoryName { get; private set; }

        /// <summary>
        /// Gets the units in the category.
        /// </summary>
        public List<string> Units { get; private set; }

        /// <summary>
        /// Gets or sets the unit convert from.
        /// </summary>
        public string UnitFrom { get; set; }

        /// <summary>
        /// Gets or sets the unit convert to.
        /// </summary>
        public string UnitTo { get; set; }

        /// <summary>
        /// UnitFrom and UnitTo stay null until set, and nothing here checks that they appear in
        /// Units.
        /// </summary>
        public UnitConverterCategory(string categoryName)
        {
            CategoryName = categoryName;
            // Units starts empty rather than null, so callers can add to it at once; the private
            // setter keeps the list itself from being replaced.
            Units = new List<string>();
        }
    }
}
