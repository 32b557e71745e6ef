/*
 * A dimensionless pipe roughness, built only through From; the Chen correlation requires it to be
 * above zero.
 */
using Mimebex.UnitsOfMeasure.Measures;

namespace Mimebex.PipeFlow.Measures
{
    public class Roughness : DimensionlessBase
    {
        private Roughness(double value)
            : base(value)
        { }

        public static Roughness From(double value) => new Roughness(value);
    }
}
