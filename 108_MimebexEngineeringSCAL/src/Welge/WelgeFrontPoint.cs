namespace Mimebex.Engineering.SCAL.Welge;

/// <summary>
/// One post-breakthrough state of a Welge displacement front along the
/// fractional-flow curve.
/// </summary>
public sealed class WelgeFrontPoint
{
    /// <summary>
    /// This constructor stores its values without checks. In WelgeFront they are computed together,
    /// so that InjectedPoreVolumes is 1 / FractionalFlowDerivative and AverageSaturation follows
    /// the documented formula. Other callers must keep those relations themselves.
    /// </summary>
    public WelgeFrontPoint(
        double wellboreSaturation,
        double fractionalFlow,
        double fractionalFlowDerivative,
        double averageSaturation,
        double injectedPoreVolumes,
        double displacementEfficiency)
    {
        WellboreSaturation = wellboreSaturation;
        FractionalFlow = fractionalFlow;
        FractionalFlowDerivative = fractionalFlowDerivative;
        AverageSaturation = averageSaturation;
        InjectedPoreVolumes = injectedPoreVolumes;
        DisplacementEfficiency = displacementEfficiency;
    }

    /// <summary>
    /// Wellbore water saturation S<sub>wc</sub> at this state.
    /// </summary>
    public double WellboreSaturation { get; }

    /// <summary>
    /// Water fractional flow f<sub>w</sub> at S<sub>wc</sub>.
    /// </summary>
    public double FractionalFlow { get; }

    /// <summary>
    /// Slope df<sub>w</sub>/dS<sub>w</sub> at S<sub>wc</sub>.
    /// </summary>
    public double FractionalFlowDerivative { get; }

    /// <summary>
    /// Average water saturation behind the front,
    /// S̄<sub>w</sub> = S<sub>wc</sub> + (1 − f<sub>w</sub>) / (df<sub>w</sub>/dS<sub>w</sub>).
    /// </summary>
    public double AverageSaturation { get; }

    /// <summary>
    /// Pore volumes injected at this state, the reciprocal of
    /// df<sub>w</sub>/dS<sub>w</sub>.
    /// </summary>
    public double InjectedPoreVolumes { get; }

    /// <summary>
    /// Displacement efficiency, the normalized average saturation
    /// (S̄<sub>w</sub> − S<sub>wi</sub>) / (1 − S<sub>wi</sub>).
    /// </summary>
    public double DisplacementEfficiency { get; }
}
