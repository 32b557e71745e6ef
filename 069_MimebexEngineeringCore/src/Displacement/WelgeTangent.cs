namespace Mimebex.Engineering.Core.Displacement;

/// <summary>
/// A fractional flow curve contract used by displacement models such as the Welge tangent
/// construction. Used instead of <see cref="Func{T, TResult}"/> as a parameter type so
/// value-type implementations can be evaluated without delegate allocation.
/// </summary>
public interface IFractionalFlowCurve
{
    /// <summary>
    /// Evaluates fractional flow at <paramref name="saturation"/>.
    /// </summary>
    /// <param name="saturation">Pore-volume saturation in [0, 1].</param>
    /// <returns>Fractional flow at the supplied saturation.</returns>
    double At(double saturation);
}

/// <summary>
/// Implements the Welge tangent construction for Buckley-Leverett displacement. Searches for the
/// saturation that maximises the tangent slope from a fixed origin (typically the connate water saturation).
/// </summary>
public static class WelgeTangent
{
    /// <summary>
    /// Finds the Welge tangent point maximising <c>F(Sw)/(Sw - origin)</c> over
    /// <paramref name="intervals"/> equally spaced samples in <c>(low, high]</c>.
    /// </summary>
    /// <typeparam name="TCurve">A value type implementing <see cref="IFractionalFlowCurve"/>.</typeparam>
    /// <param name="curve">Fractional flow curve evaluated at the sample saturations.</param>
    /// <param name="low">Lower saturation bound (typically <c>Swc</c>).</param>
    /// <param name="high">Upper saturation bound (typically <c>1 - Sorw</c>).</param>
    /// <param name="intervals">Number of samples (must be ≥ 1).</param>
    /// <param name="origin">Tangent origin saturation (typically <c>Swc</c>).</param>
    /// <param name="minimumChordLength">Chord length threshold at or below which a candidate is skipped as numerically degenerate. Passing <c>0</c> prunes only non-positive chords.</param>
    /// <returns>
    /// Tuple of <c>(Welge saturation, fractional flow at that saturation, tangent slope)</c>. When no
    /// candidate is accepted, the function returns a sentinel
    /// <c>(NaN, NaN, NegativeInfinity)</c> so callers can detect no-front conditions and fall back.
    /// </returns>
    /// <exception cref="ArgumentOutOfRangeException"><paramref name="intervals"/> is less than 1.</exception>
    public static (double welgeSaturation, double fractionalFlow, double slope) Find<TCurve>(
        in TCurve curve, double low, double high, int intervals, double origin, double minimumChordLength)
        where TCurve : struct, IFractionalFlowCurve
    {
        // With fewer than one interval the loop would take no sample and silently return the
        // no-front sentinel.
        ArgumentOutOfRangeException.ThrowIfLessThan(intervals, 1);

        // These starting values are returned as the no-front sentinel when every sample is
        // skipped; NegativeInfinity lets the first finite slope win.
        var welgeSaturation = double.NaN;
        var welgeFractionalFlow = double.NaN;
        var slopeMax = double.NegativeInfinity;

        // Starts at i = 1 so low itself is never sampled, and i = intervals reaches high. Example:
        // low 0.2, high 0.8, intervals 3 samples about 0.4, 0.6 and 0.8.
        for (var i = 1; i <= intervals; i++)
        {
            var saturation = low + ((high - low) * i / intervals);
            var fw = curve.At(saturation);
            var chordLength = saturation - origin;

            // Skips samples whose distance from origin is at or below the threshold, so the
            // division below never uses a degenerate chord.
            if (chordLength <= minimumChordLength)
            {
                continue;
            }

            var slope = fw / chordLength;
            // Written as a negated comparison so a NaN slope is never accepted; equal slopes keep
            // the earlier, lower saturation.
            if (!(slope > slopeMax))
            {
                continue;
            }

            slopeMax = slope;
            welgeSaturation = saturation;
            welgeFractionalFlow = fw;
        }

        return (welgeSaturation, welgeFractionalFlow, slopeMax);
    }

    /// <summary>
    /// Convenience overload that wraps a delegate into <see cref="IFractionalFlowCurve"/>.
    /// High-frequency callers should prefer the generic overload.
    /// </summary>
    /// <param name="fractionalFlow">Delegate evaluating fractional water flow at a saturation sample.</param>
    /// <param name="low">Lower saturation bound (typically <c>Swc</c>).</param>
    /// <param name="high">Upper saturation bound (typically <c>1 - Sorw</c>).</param>
    /// <param name="intervals">Number of samples (must be ≥ 1).</param>
    /// <param name="origin">Tangent origin saturation (typically <c>Swc</c>).</param>
    /// <param name="minimumChordLength">Chord length pruning threshold (see generic overload).</param>
    /// <returns>Welge tangent point and slope; see the generic overload.</returns>
    public static (double welgeSaturation, double fractionalFlow, double slope) Find(
        Func<double, double> fractionalFlow, double low, double high, int intervals,
        double origin, double minimumChordLength)
    {
        ArgumentNullException.ThrowIfNull(fractionalFlow);
        var curve = new DelegateCurve(fractionalFlow);
        return Find(in curve, low, high, intervals, origin, minimumChordLength);
    }

    /// <summary>
    /// Adapts the delegate to the struct constraint of the generic overload.
    /// </summary>
    private readonly struct DelegateCurve(Func<double, double> fractionalFlow) : IFractionalFlowCurve
    {
        public double At(double saturation) => fractionalFlow(saturation);
    }
}
