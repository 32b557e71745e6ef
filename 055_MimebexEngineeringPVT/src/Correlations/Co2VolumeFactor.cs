using System;
using Mimebex.Engineering.Core.Measures;

namespace Mimebex.Engineering.PVT.Correlations;

/// <summary>
/// Carbon dioxide volume factor calculations from the Span and Wagner (1996)
/// equation of state.
/// </summary>
public static class Co2VolumeFactor
{
    private static readonly Pressure SurfacePressure = Pressure.FromPsi(14.7);

    private static readonly Temperature SurfaceTemperature = Temperature.FromDegF(60.0);

    /// <summary>
    /// Lazy solves the EOS once, on first use. In the default thread-safety mode a thrown exception
    /// is cached and rethrown on later reads.
    /// </summary>
    private static readonly Lazy<Density> SurfaceDensityLazy = new(
        () => Co2SpanWagner.Density(SurfacePressure, SurfaceTemperature));

    /// <summary>
    /// CO2 density at 14.7 psi and 60 °F from the Span and Wagner (1996) EOS.
    /// </summary>
    public static Density SurfaceDensity => SurfaceDensityLazy.Value;

    /// <summary>
    /// Calculate the CO2 volume factor using in-situ density from the Span and
    /// Wagner (1996) equation of state at the specified P and T.
    /// </summary>
    /// <param name="P">Absolute pressure.</param>
    /// <param name="T">Absolute temperature.</param>
    /// <returns>Volume factor in rcf/scf.</returns>
    public static VolumeFactor Bg(Pressure P, Temperature T)
    {
        Density insituDensity = Co2SpanWagner.Density(P, T);
        // For a fixed mass, the volume ratio equals the density ratio. Surface 1.87 kg/m³ over
        // in-situ 187 kg/m³ gives 0.01 rcf/scf. The result is not bounds-checked here.
        return VolumeFactor.FromRcfPerScf(SurfaceDensity.KgPerM3 / insituDensity.KgPerM3);
    }
}
