/*
 * An area stored in m2; FromFt2 converts to m2 on the way in, and Ft2 converts back out on each
 * read.
 */
using Mimebex.UnitsOfMeasure;
using Mimebex.UnitsOfMeasure.Measures;

namespace Mimebex.PipeFlow.Measures
{
    public class Area : MeasureBase
    {
        public double M2 { get => Value; }
        public double Ft2 { get => To("ft2"); }

        private Area(double value)
            : base(value, "m2")
        { }

        public static Area FromM2(double value) => new Area(value);
        public static Area FromFt2(double value) =>
            new Area(UnitConverter.ConvertFromTo(value, "ft2", "m2"));
    }
}
