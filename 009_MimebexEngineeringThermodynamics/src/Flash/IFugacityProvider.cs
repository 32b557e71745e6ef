using Mimebex.Engineering.Thermodynamics.Eos;

namespace Mimebex.Engineering.Thermodynamics.Flash;

/// <summary>
/// The fugacity source of the stability and multiphase-split searches: the density root of lower
/// Gibbs energy of a composition, with its reduced Gibbs energy Σ x·(ln x + ln φ).
/// </summary>
internal interface IFugacityProvider
{
    /// <summary>The lower-Gibbs root of <paramref name="x"/> at (T, P); when
    /// <paramref name="lnPhi"/> is given, the ln φ of that root is written into it.</summary>
    (Phase Root, double Gibbs) LowerGibbsRoot(double T, double P, double[] x, double[]? lnPhi);
}
