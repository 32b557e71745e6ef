/*
 * A length stored in metres. FromFeet and FromInches convert on the way in, and Feet and Inches
 * convert on each read. The pipe-flow helpers read diameters through Inches and Feet.
 */
using Mimebex.UnitsOfMeasure;
using Mimebex.UnitsOfMeasure.Measures;

namespace Mimebex.PipeFlow.Measures
{
    public class Length : MeasureBase
    {
        public double Metres { get => Value; }
        public double Feet { get => To("ft"); }
        public double Inches { get => To("in"); }

        private Length(double value)
            : base(value, "m")
        { }

        public static Length FromMetres(double value) => new Length(value);
        public static Length FromFeet(double value) =>
            new Length(UnitConverter.ConvertFromTo(value, "ft", "m"));
        public static Length FromInches(double value) =>
            new Length(UnitConverter.ConvertFromTo(value, "in", "m"));
    }
}
