using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.SCAL;

/// <summary>
/// Shared saturation range helpers with a small tolerance around the
/// physical endpoints.
/// </summary>
internal static class SaturationRange
{
    /// <summary>Tolerance allowed past a saturation endpoint.</summary>
    internal const double EndpointTolerance = 1e-9;

    /// <summary>
    /// Accepts a finite saturation within <c>[0, 1]</c> up to
    /// <see cref="EndpointTolerance"/>; any other value is passed to the
    /// general saturation validation.
    /// </summary>
    internal static void ValidatePhysicalRange(double saturation, string paramName)
    {
        // A finite value within [0, 1], widened by the tolerance at each end, returns here. For
        // example, −1e-9 and 1 + 1e-9 are both accepted.
        if (double.IsFinite(saturation)
            && saturation >= -EndpointTolerance
            && saturation <= 1.0 + EndpointTolerance)
        {
            return;
        }

        // Everything else, including NaN and the infinities, is handed to the general saturation
        // validation.
        SaturationBounds.Any.Validate(saturation, paramName);
    }
}
