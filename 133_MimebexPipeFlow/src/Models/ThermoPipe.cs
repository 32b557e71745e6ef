/*
 * Extends Pipe with inlet and outlet temperatures, both set once in the constructor.
 * MidTemperature is recomputed on each read as their arithmetic mean in °F, so 100 °F and 200 °F
 * give 150 °F. Because the conversion to another scale is linear, the same midpoint holds in that
 * scale too.
 */
using Mimebex.PipeFlow.Measures;
using Mimebex.UnitsOfMeasure.Measures;

namespace Mimebex.PipeFlow.Models
{
    public class ThermoPipe : Pipe
    {
        public Temperature InletTemperature { get; }
        public Temperature OutletTemperature { get; }
        public Temperature MidTemperature
        {
            get => Temperature.FromDegF((OutletTemperature.DegF + InletTemperature.DegF) / 2);
        }

        public ThermoPipe(Length length, Angle angle, Roughness roughness, Length innerDiameter, Temperature inletTemperature, Temperature outletTemperature)
            : base(length, angle, roughness, innerDiameter)
        {
            InletTemperature = inletTemperature;
            OutletTemperature = outletTemperature;
        }
    }
}
