namespace Mimebex.Engineering.SCAL.Welge;

/// <summary>
/// The Welge (1952) displacement-front solution.
/// </summary>
public sealed class WelgeFrontResult
{
    /// <summary>
    /// Values are stored without checks. The PostBreakthrough list reference is kept as passed, so
    /// later changes to a mutable list show through this result.
    /// </summary>
    public WelgeFrontResult(
        double frontSaturation,
        double frontFractionalFlow,
        double breakthroughPoreVolumes,
        double breakthroughRecoveryFactor,
        double averageSaturationAtBreakthrough,
        IReadOnlyList<WelgeFrontPoint> postBreakthrough)
    {
        FrontSaturation = frontSaturation;
        FrontFractionalFlow = frontFractionalFlow;
        BreakthroughPoreVolumes = breakthroughPoreVolumes;
        BreakthroughRecoveryFactor = breakthroughRecoveryFactor;
        // WelgeFront passes Swi plus the breakthrough pore volumes here, which is the same
        // quantity its recovery factor is normalized from.
        AverageSaturationAtBreakthrough = averageSaturationAtBreakthrough;
        PostBreakthrough = postBreakthrough;
    }

    /// <summary>
    /// Displacement front (shock) water saturation S<sub>wf</sub>.
    /// </summary>
    public double FrontSaturation { get; }

    /// <summary>
    /// Water fractional flow f<sub>w</sub> at S<sub>wf</sub>.
    /// </summary>
    public double FrontFractionalFlow { get; }

    /// <summary>
    /// Pore volumes injected at breakthrough,
    /// (S<sub>wf</sub> − S<sub>wi</sub>) / f<sub>w</sub>(S<sub>wf</sub>).
    /// </summary>
    public double BreakthroughPoreVolumes { get; }

    /// <summary>
    /// Recovery at breakthrough,
    /// (S̄<sub>w</sub>|<sub>BT</sub> − S<sub>wi</sub>) / (1 − S<sub>wi</sub>).
    /// </summary>
    public double BreakthroughRecoveryFactor { get; }

    /// <summary>
    /// Average water saturation at breakthrough,
    /// S<sub>wi</sub> plus the pore volumes injected at breakthrough.
    /// </summary>
    public double AverageSaturationAtBreakthrough { get; }

    /// <summary>
    /// Post-breakthrough states behind the front.
    /// </summary>
    public IReadOnlyList<WelgeFrontPoint> PostBreakthrough { get; }
}
