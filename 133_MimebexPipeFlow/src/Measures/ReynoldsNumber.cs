/*
 * A dimensionless Reynolds number, which can be built with either the public constructor or From.
 */
using Mimebex.UnitsOfMeasure.Measures;

namespace Mimebex.PipeFlow.Measures
{
    public class ReynoldsNumber : DimensionlessBase
    {
        public ReynoldsNumber(double value)
            : base(value)
        { }

        public static ReynoldsNumber From(double value) => new ReynoldsNumber(value);
    }
}
