/*
 * A gas-liquid ratio stored as a dimensionless number. FromScfPerBbl converts ft3/bbl to "1", and
 * ScfPerBbl converts back.
 */
using Mimebex.UnitsOfMeasure;
using Mimebex.UnitsOfMeasure.Measures;

namespace Mimebex.PipeFlow.Measures
{
    public class GasLiquidRatio : DimensionlessBase
    {
        public double ScfPerBbl { get => To("ft3/bbl"); }

        private GasLiquidRatio(double value)
            : base(value)
        { }

        public static GasLiquidRatio FromScfPerBbl(double value) =>
            new GasLiquidRatio(UnitConverter.ConvertFromTo(value, "ft3/bbl", "1"));
    }
}
