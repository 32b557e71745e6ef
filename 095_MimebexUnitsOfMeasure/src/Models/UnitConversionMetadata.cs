namespace Mimebex.UnitsOfMeasure.Models
{
    /// <summary>
    /// Represents the conversion metadata for a unit.
    /// </summary>
    public class UnitConversionMetadata
    {
        /// <summary>
        /// Gets or sets the abbreviation of the unit.
        /// </summary>
        public string Abbreviation { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the name of the unit.
        /// </summary>
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the conversion factor to the base unit.
        /// </summary>
        public double Factor { get; set; }

        /// <summary>
        /// Gets or sets the base unit abbreviation.
        /// </summary>
        public string BaseAbbr { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the shift value for temperature units.
        /// </summary>
        public double Shift { get; set; }

        /// <summary>
        /// Gets or sets whether this unit is coherent (requires no conversion factor).
        /// </summary>
        public bool IsCoherent { get; set; }

        /// <summary>
        /// Gets or sets the quantity abbreviation.
        /// </summary>
        public string QuantityAbbr { get; set; } = string.Empty;
    }
}
