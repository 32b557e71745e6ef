/*
 * A velocity stored in m/s. FromFtPerS converts on the way in, and FtPerS converts on each read;
 * the pipe-flow helpers build their results through FromFtPerS.
 */
using Mimebex.UnitsOfMeasure;
using Mimebex.UnitsOfMeasure.Measures;

namespace Mimebex.PipeFlow.Measures
{
    public class Velocity : MeasureBase
    {
        public double MPerS { get => Value; }
        public double FtPerS { get => To("ft/s"); }

        private Velocity(double value)
            : base(value, "m/s")
        { }

        public static Velocity FromMPerS(double value) => new Velocity(value);
        public static Velocity FromFtPerS(double value) =>
            new Velocity(UnitConverter.ConvertFromTo(value, "ft/s", "m/s"));
    }
}
