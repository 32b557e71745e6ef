namespace Mimebex.Engineering.SF.Pipeline.SinglePhase;

/// <summary>
/// Choices for the many equations that have been used to estimate the Darcy friction factor.
/// </summary>
public enum FrictionCorrelation
{
    /// <summary>
    /// Chen's approximation comparable in accuracy to Colebrook-White.
    /// </summary>
    Chen,
    /// <summary>
    /// The classic Colebrook-White equation which provides the average roughness
    /// values for Moody Chart.
    /// </summary>
    ColebrookWhite,
    /// <summary>
    /// Haaland equation is a Colebrook-White approximation for direct arithmetic calculation.
    /// </summary>
    Haaland,
    /// <summary>
    /// Swamee-Jain is also a Colebrook-White approximation for direct arithmetic calculation,
    /// but not as accurate as the Haaland equation especially for larger relative roughness.
    /// </summary>
    SwameeJain
}
