using Mimebex.Engineering.Core.Exceptions;
using Mimebex.Engineering.Core.Validation;
using Mimebex.Engineering.SCAL.WaterOil;
using Mimebex.Numerics.Interpolation;

namespace Mimebex.Engineering.SCAL.Welge;

/// <summary>
/// Welge (1952) analytical piston-like displacement front for the
/// <b>incompressible, immiscible, 1-D linear, homogeneous, horizontal</b>
/// two-phase flow of water and oil: the Buckley–Leverett water–oil shock front.
/// </summary>
/// <remarks>
/// <para>
/// The front saturation S<sub>wf</sub> is the point of tangency of a line
/// through the connate point (<c>S<sub>wi</sub>, f<sub>w</sub> = 0</c>) to the
/// fractional-flow curve, as located by the relative permeability table.
/// </para>
/// <para>
/// After breakthrough the solution is tabulated at wellbore saturations
/// between S<sub>wf</sub> and <c>1 − S<sub>or</sub></c>, giving the average
/// saturation behind the front, the pore volumes injected and the
/// displacement efficiency at each state.
/// </para>
/// </remarks>
/// <seealso href="../guides/ALGORITHMS.md">Algorithms (workspace root)</seealso>
public static class WelgeFront
{
    /// <summary>Default number of tabulated points along the post-breakthrough sweep.</summary>
    private const int DefaultPostBreakthroughPointCount = 8;

    /// <summary>
    /// Computes the Welge displacement-front solution of an
    /// <b>incompressible, immiscible, 1-D linear, homogeneous, horizontal</b>
    /// water–oil displacement up to and beyond breakthrough.
    /// </summary>
    /// <param name="relPerm">
    /// Tabulated (or smoothed monotone cubic Hermite) water–oil relative
    /// permeability data supplying Krw(Sw) and Krow(Sw).
    /// </param>
    /// <param name="viscosityRatio">
    /// Oil-to-water viscosity ratio μ<sub>o</sub>/μ<sub>w</sub>.
    /// </param>
    /// <param name="postBreakthroughSaturations">
    /// Optional explicit wellbore saturations in
    /// <c>[S<sub>wf</sub>, 1 − S<sub>or</sub>)</c> at which to tabulate the
    /// post-breakthrough solution. When <c>null</c> (the default) a small
    /// fixed number of evenly spaced points is used.
    /// </param>
    /// <param name="sampleCount">Resolution of the fractional-flow table.</param>
    /// <returns>
    /// The breakthrough-front solution, or <c>null</c> when no shock front
    /// exists for the given data.
    /// </returns>
    /// <exception cref="System.ArgumentNullException"><paramref name="relPerm"/> is <c>null</c>.</exception>
    /// <exception cref="System.ArgumentOutOfRangeException">
    /// A supplied post-breakthrough saturation lies outside
    /// <c>[S<sub>wf</sub>, 1 − S<sub>or</sub>)</c>.
    /// </exception>
    /// <exception cref="PhysicsConstraintException">
    /// The fractional-flow curve has no positive slope at a post-breakthrough
    /// saturation, so the state there is not defined.
    /// </exception>
    public static WelgeFrontResult? ByWelge1952(
        RelPermTable relPerm,
        double viscosityRatio,
        IReadOnlyList<double>? postBreakthroughSaturations = null,
        int sampleCount = 201)
    {
        // Inputs are checked before any table is built, so a bad viscosity ratio fails before the
        // shock-front search runs.
        ArgumentNullException.ThrowIfNull(relPerm);
        RelPermBounds.ViscosityRatio.Validate(viscosityRatio, nameof(viscosityRatio));

        // When there is no tangent line from the connate point, this returns before the
        // fractional-flow table is built.
        double? swFront = relPerm.FindShockFront(viscosityRatio, sampleCount);
        if (swFront is null)
        {
            return null;
        }

        // This table uses the same viscosity ratio and sample count as the front search, so the
        // front saturation is read from a matching curve.
        InterpolationTable1D fractionalFlow = relPerm.GetFractionalFlow(viscosityRatio, sampleCount);

        double swiConnate = relPerm.Swi;
        // This is the upper end of the mobile water band. The post-breakthrough interval excludes
        // it.
        double swMax = 1.0 - relPerm.Sor;
        double frontSaturation = swFront.Value;

        // Fractional flow at the front and pore volumes injected at breakthrough.
        double fractionalFlowAtFront = fractionalFlow.Interpolate(frontSaturation);
        // Worked example: Swi = 0.2, Swf = 0.6 and fw(Swf) = 0.8 give (0.6 − 0.2) / 0.8 = 0.5 pore
        // volumes at breakthrough.
        double breakthroughPoreVolumes =
            (frontSaturation - swiConnate) / fractionalFlowAtFront;

        // This is passed to the result as the average saturation at breakthrough. With the numbers
        // above it is 0.2 + 0.5 = 0.7, and the recovery factor below is (0.7 − 0.2) / 0.8 = 0.625.
        double breakthroughWellboreSaturation = swiConnate + breakthroughPoreVolumes;

        // Average saturation at breakthrough, normalized to the recovery factor.
        double breakthroughRecoveryFactor =
            (breakthroughWellboreSaturation - swiConnate) / (1.0 - swiConnate);

        // A supplied list is used as given, in its order and with any duplicates. An empty list
        // yields no post-breakthrough points. Only null selects the default sweep.
        IReadOnlyList<double> sweep = postBreakthroughSaturations
                                      ?? DefaultSweep(frontSaturation, swMax);

        List<WelgeFrontPoint> postBreakthrough = new(sweep.Count);

        foreach (double swc in sweep)
        {
            // The physical water-saturation check runs before the interval check, so a value that
            // is not physical fails there first.
            SaturationBounds.Water.Validate(swc, nameof(postBreakthroughSaturations));

            // The interval is half-open: Swf itself is allowed and 1 − Sor is rejected. The
            // default sweep also stops short of 1 − Sor.
            if (swc < frontSaturation || swc >= swMax)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(postBreakthroughSaturations),
                    swc,
                    $"Post-breakthrough saturations must lie in [{frontSaturation}, {swMax}).");
            }

            double fractionalFlowValue = fractionalFlow.Interpolate(swc);
            double fractionalFlowPrime = fractionalFlow.Differentiate(swc);

            // Both the average saturation and the injected pore volumes divide by this slope. A
            // zero or negative slope throws instead of producing an infinite or negative state.
            if (fractionalFlowPrime <= 0.0)
            {
                throw new PhysicsConstraintException(
                    $"The fractional-flow curve has no positive slope at Sw = {swc}, so the " +
                    "post-breakthrough state there is not defined.");
            }

            // Average saturation behind the front, pore volumes injected, and
            // the normalized displacement efficiency.
            double deltaZoneAverageSaturation = swc + (1.0 - fractionalFlowValue) / fractionalFlowPrime;
            // For example, a slope of 2 gives 0.5 pore volumes. With fw = 0.9 at Swc = 0.65, the
            // average is 0.65 + 0.1 / 2 = 0.70.
            double injectedPoreVolumes = 1.0 / fractionalFlowPrime;
            double displacementEfficiency =
                (deltaZoneAverageSaturation - swiConnate) / (1.0 - swiConnate);

            postBreakthrough.Add(
                new WelgeFrontPoint(
                    swc,
                    fractionalFlowValue,
                    fractionalFlowPrime,
                    deltaZoneAverageSaturation,
                    injectedPoreVolumes,
                    displacementEfficiency));
        }

        // The result is built only after every sweep point has passed its checks, so a failure at
        // any point returns no partial result.
        return new WelgeFrontResult(
            frontSaturation,
            fractionalFlowAtFront,
            breakthroughPoreVolumes,
            breakthroughRecoveryFactor,
            breakthroughWellboreSaturation,
            postBreakthrough);
    }

    /// <summary>
    /// This produces eight points starting at Swf, spaced by (swMax − swFront) / 8, and never
    /// reaches swMax. For example, Swf = 0.6 and swMax = 0.8 give 0.600, 0.625, …, 0.775.
    /// </summary>
    private static IReadOnlyList<double> DefaultSweep(double swFront, double swMax)
    {
        double[] sweep = new double[DefaultPostBreakthroughPointCount];

        for (int index = 0; index < sweep.Length; index++)
        {
            // Left-to-right evaluation makes the product a double before the division. The integer
            // index therefore never goes through integer division.
            sweep[index] = swFront + (swMax - swFront) * index / DefaultPostBreakthroughPointCount;
        }

        return sweep;
    }
}
