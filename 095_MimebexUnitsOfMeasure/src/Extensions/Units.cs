/*
 * Declares integer constants for meter, second, kilogram and kelvin, each tagged through a Unit
 * attribute with its symbol.
 */
using Mimebex.UnitsOfMeasure;
using Mimebex.UnitsOfMeasure.Models.Interfaces;
using Mimebex.UnitsOfMeasure.Models.Transformations;
using Mimebex.UnitsOfMeasure.Models.Units;

namespace Mimebex.UnitsOfMeasure.Extensions
{
    public static class Units
    {
        /// <summary>
        /// All four constants equal 1, so only the attribute text tells them apart.
        /// </summary>
        [Unit("m")]
        public const int Meter = 1;

        [Unit("s")]
        public const int Second = 1;

        [Unit("kg")]
        public const int Kilogram = 1;

        [Unit("K")]
        public const int Kelvin = 1;
    }
}
