/*
 * A volumetric flow rate stored in m3/s. Each factory converts from bbl/d, mmscf/d or mscf/d into
 * m3/s, and every property converts back out on each read. The velocity helpers read Ft3PerS,
 * whatever unit the rate was built from.
 */
using Mimebex.UnitsOfMeasure;
using Mimebex.UnitsOfMeasure.Measures;

namespace Mimebex.PipeFlow.Measures
{
    public class FlowRate : MeasureBase
    {
        public double BblPerD { get => To("bbl/d"); }
        public double Ft3PerS { get => To("ft3/s"); }
        public double MscfPerD { get => To("mscf/d"); }
        public double MmscfPerD { get => To("mmscf/d"); }

        private FlowRate(double value)
            : base(value, "m3/s")
        { }

        public static FlowRate FromBblPerD(double value) =>
            new FlowRate(UnitConverter.ConvertFromTo(value, "bbl/d", "m3/s"));

        public static FlowRate FromMmscfPerD(double value) =>
            new FlowRate(UnitConverter.ConvertFromTo(value, "mmscf/d", "m3/s"));

        public static FlowRate FromMscfPerD(double value) =>
            new FlowRate(UnitConverter.ConvertFromTo(value, "mscf/d", "m3/s"));
    }
}
