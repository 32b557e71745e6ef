/*
 * Contract for an object that reports whether it is unproportional and may expose a proportional
 * transformation toward a coherent form.
 */
using Mimebex.UnitsOfMeasure.Models.Transformations;
using Mimebex.UnitsOfMeasure.Models.Units;

namespace Mimebex.UnitsOfMeasure.Models.Interfaces
{
    public interface ICouldBeUnproportional
    {
        bool IsUnproportional { get; }
        /// <summary>
        /// Nullable, so an implementer may return null here.
        /// </summary>
        QuantityTransformation? ProportionalTransformationToCoherent { get; }
    }
}
