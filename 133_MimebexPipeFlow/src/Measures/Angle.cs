/*
 * An angle stored in the "dega" unit, so Degrees returns the stored value directly and Radians
 * converts it on each read.
 */
using Mimebex.UnitsOfMeasure.Measures;

namespace Mimebex.PipeFlow.Measures
{
    public class Angle : MeasureBase
    {
        public double Degrees { get => Value; }
        public double Radians { get => To("rad"); }

        private Angle(double value)
            : base(value, "dega")
        { }

        public static Angle FromDegrees(double value) => new Angle(value);
    }
}
