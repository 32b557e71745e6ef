/*
 * A dimensionless friction factor that can only be created through From.
 */
using Mimebex.UnitsOfMeasure.Measures;

namespace Mimebex.PipeFlow.Measures
{
    public class FrictionFactor : DimensionlessBase
    {
        private FrictionFactor(double value)
            : base(value)
        { }

        public static FrictionFactor From(double value) => new FrictionFactor(value);
    }
}
