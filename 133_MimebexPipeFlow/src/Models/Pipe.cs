/*
 * An immutable description of a pipe segment, whose values are set once in the constructor without
 * checks. The constructor takes angle before roughness, an order that differs from the property
 * order.
 */
using Mimebex.PipeFlow.Measures;

namespace Mimebex.PipeFlow.Models
{
    public class Pipe
    {
        public Length Length { get; }
        public Roughness Roughness { get; }
        public Angle Angle { get; }
        public Length InnerDiameter { get; }

        public Pipe(Length length, Angle angle, Roughness roughness, Length innerDiameter)
        {
            Length = length;
            Angle = angle;
            Roughness = roughness;
            InnerDiameter = innerDiameter;
        }
    }
}
