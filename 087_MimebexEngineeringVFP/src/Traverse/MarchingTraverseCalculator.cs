using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.VFP.Abstractions;
using Mimebex.Engineering.VFP.Models;

namespace Mimebex.Engineering.VFP.Traverse;

/// <summary>
/// A pressure traverse calculated by marching along the pipe in the direction
/// of flow: the pressure drop across the first increment is obtained with the
/// pressure at the start of that increment, and the pressure at the end of the
/// increment becomes the start of the next, until the pressure at the far end
/// of the pipe is obtained.
/// </summary>
/// <remarks>
/// <para>
/// The easiest approach to perform the calculations is to pick an increment
/// length (currently only calculations over fixed length increments are
/// supported) and the pressure at the start of the first increment, then
/// proceed as follows:
/// </para>
/// <list type="number">
/// <item>Start with the increment length and the initial pressure.</item>
/// <item>Calculate the pressure drop across the increment using the fixed
/// point method for a pressure traverse calculation.</item>
/// <item>Calculate the pressure at the end of the increment.</item>
/// <item>Move to the next increment, setting its initial pressure to the pressure
/// at the end of the last, and repeat the process until the pressure at the far
/// end of the pipe is determined.</item>
/// </list>
/// <para>
/// Where the gradient depends on the temperature, the gradient function for
/// each increment is evaluated at the temperature at that increment's midpoint.
/// </para>
/// </remarks>
public class MarchingTraverseCalculator : IPressureTraverseCalculator
{
    /// <summary>
    /// Default increment length, feet.
    /// </summary>
    public const double DefaultIncrementFeet = 100;

    private readonly double _incrementFeet;
    private readonly FixedPointTraverseCalculator _step;

    public MarchingTraverseCalculator()
        : this(DefaultIncrementFeet)
    {
    }

    /// <param name="incrementFeet">Increment length, feet. The pipe is divided
    /// into the smallest whole number of equal increments whose length does not
    /// exceed this value.</param>
    /// <param name="step">Fixed-point calculator used for each increment;
    /// constructed with the defaults when not supplied.</param>
    public MarchingTraverseCalculator(double incrementFeet, FixedPointTraverseCalculator? step = null)
    {
        // The negated test also rejects NaN and infinities, which a plain "<= 0" check would let
        // through.
        if (!double.IsFinite(incrementFeet) || incrementFeet <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(incrementFeet), incrementFeet, "Increment length must be positive.");
        }

        _incrementFeet = incrementFeet;
        _step = step ?? new FixedPointTraverseCalculator();
    }

    /// <remarks>
    /// The gradient is evaluated at an increment's mid pressure: arithmetic
    /// mean of its inlet and outlet pressures.
    /// </remarks>
    public Pressure OutletPressure(
        PressureGradientFunc gradientFunc,
        Length pipeLength,
        Pressure inletPressure,
        FlowRate Ql,
        FlowRate Qg)
        => MarchToOutlet(
            _ => gradientFunc,
            pipeLength,
            inletPressure,
            Ql,
            Qg);

    /// <remarks>
    /// The gradient is evaluated at an increment's mid pressure: arithmetic
    /// mean of its inlet and outlet pressures.
    /// </remarks>
    public Pressure InletPressure(
        PressureGradientFunc gradientFunc,
        Length pipeLength,
        Pressure outletPressure,
        FlowRate Ql,
        FlowRate Qg)
        => MarchToInlet(
            _ => gradientFunc,
            pipeLength,
            outletPressure,
            Ql,
            Qg);

    /// <remarks>
    /// The temperature of an increment is taken at its midpoint along the pipe
    /// (see <c>TemperatureProfile.Along</c>).
    /// </remarks>
    public Pressure OutletPressure(
        PressureGradientAtTemperatureFunc gradientFunc,
        Length pipeLength,
        Pressure inletPressure,
        FlowRate Ql,
        FlowRate Qg,
        Temperature inletTemperature,
        Temperature outletTemperature)
        => MarchToOutlet(
            fractionFromInlet => AtTemperature(
                gradientFunc,
                TemperatureProfile.Along(inletTemperature, outletTemperature, fractionFromInlet)),
            pipeLength,
            inletPressure,
            Ql,
            Qg);

    /// <remarks>
    /// The temperature of an increment is taken at its midpoint along the pipe
    /// (see <c>TemperatureProfile.Along</c>).
    /// </remarks>
    public Pressure InletPressure(
        PressureGradientAtTemperatureFunc gradientFunc,
        Length pipeLength,
        Pressure outletPressure,
        FlowRate Ql,
        FlowRate Qg,
        Temperature inletTemperature,
        Temperature outletTemperature)
        => MarchToInlet(
            fractionFromOutlet => AtTemperature(
                gradientFunc,
                TemperatureProfile.Along(outletTemperature, inletTemperature, fractionFromOutlet)),
            pipeLength,
            outletPressure,
            Ql,
            Qg);

    private Pressure MarchToOutlet(
        Func<double, PressureGradientFunc> gradientAt,
        Length pipeLength,
        Pressure inletPressure,
        FlowRate Ql,
        FlowRate Qg)
    {
        (int increments, Length incrementLength) = Increments(pipeLength);

        Pressure pressure = inletPressure;

        for (int i = 0; i < increments; i++)
        {
            // The per-increment bounds keep each outlet at or above the minimum, so reaching it
            // means the pressure equals the minimum. That pressure is then returned. An inlet
            // already at or below the minimum is returned unchanged.
            if (pressure.Psi <= _step.MinPressurePsi)
            {
                // Once the pressure has reached the minimum pressure the
                // remaining increments are not traversed.
                break;
            }

            // (i + 0.5) / increments is the midpoint of increment i as a fraction from the inlet.
            // With 4 increments these are 0.125, 0.375, 0.625 and 0.875.
            pressure = _step.OutletPressure(
                gradientAt((i + 0.5) / increments),
                incrementLength,
                pressure,
                Ql,
                Qg);
        }

        return pressure;
    }

    private Pressure MarchToInlet(
        Func<double, PressureGradientFunc> gradientAt,
        Length pipeLength,
        Pressure outletPressure,
        FlowRate Ql,
        FlowRate Qg)
    {
        (int increments, Length incrementLength) = Increments(pipeLength);

        Pressure pressure = outletPressure;

        // There is no early stop here. Each upstream step already keeps the inlet at or above the
        // minimum.
        for (int i = 0; i < increments; i++)
        {
            // The fraction is measured from the outlet. The temperature overload swaps the outlet
            // and inlet temperatures in TemperatureProfile.Along so the temperature matches the
            // increment's position.
            pressure = _step.InletPressure(
                gradientAt((i + 0.5) / increments),
                incrementLength,
                pressure,
                Ql,
                Qg);
        }

        return pressure;
    }

    /// <summary>
    /// The gradient evaluated at a fixed temperature, read as a traverse
    /// gradient function at the mid-increment pressure.
    /// </summary>
    private static PressureGradientFunc AtTemperature(
        PressureGradientAtTemperatureFunc gradientFunc,
        Temperature t)
        => (ql, qg, pressure) => gradientFunc(ql, qg, pressure, t);

    /// <summary>
    /// The number of whole, equal increments and the length of each, no longer
    /// than the configured increment length.
    /// </summary>
    private (int Count, Length Length) Increments(Length pipeLength)
    {
        double feet = pipeLength.Feet;

        // The 1e-9 stops floating-point noise on an exact multiple from adding an extra increment.
        // For example, 1000 ft at 100 ft gives 10 increments, while 250 ft gives ceil(2.5) = 3
        // increments. Zero or negative lengths still give one increment.
        int count = Math.Max(1, (int)Math.Ceiling(feet / _incrementFeet - 1e-9));

        // The equal increments sum to the full pipe length. For example, 250 ft in 3 increments
        // gives 83.33 ft each.
        return (count, Length.FromFeet(feet / count));
    }
}
