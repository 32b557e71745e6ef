/*
 * An acceleration stored in m/s2, with factories and readers for m/s2 and ft/s2. Gravity builds a
 * new instance from 32.174 ft/s2 on each access.
 */
using Mimebex.UnitsOfMeasure.Measures;
using Mimebex.UnitsOfMeasure;

namespace Mimebex.PipeFlow.Measures
{
    public class Acceleration : MeasureBase
    {
        public static Acceleration Gravity { get => FromFtPerS2(32.174); }

        public double MPerS2 { get => Value; }
        public double FtPerS2 { get => To("ft/s2"); }

        private Acceleration(double value)
            : base(value, "m/s2")
        { }

        public static Acceleration FromMPerS2(double value) => new Acceleration(value);
        public static Acceleration FromFtPerS2(double value) =>
            new Acceleration(UnitConverter.ConvertFromTo(value, "ft/s2", "m/s2"));
    }
}
