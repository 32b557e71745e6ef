/*
 * A mass flow rate stored in kg/s, built from lb/d and read back in lb/d through the unit
 * converter.
 */
using Mimebex.UnitsOfMeasure;
using Mimebex.UnitsOfMeasure.Measures;

namespace Mimebex.PipeFlow.Measures
{
    public class MassFlowRate : MeasureBase
    {
        public double LbPerD { get => To("lb/d"); }

        private MassFlowRate(double value)
            : base(value, "kg/s")
        { }

        public static MassFlowRate FromLbPerD(double value) =>
            new MassFlowRate(UnitConverter.ConvertFromTo(value, "lb/d", "kg/s"));
    }
}
