using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.EoR.Co2;

/// <summary>
/// A CO₂-EoR process estimate for one flood (pattern): the flood timing, the injection process, saturations and
/// efficiencies, the Koval factor, WAG ratio, injectivity and throughput-time ratios and the utilization.
/// </summary>
/// <param name="Timing">The flood timing — start and end of the CO₂ injection.</param>
/// <param name="Process">The injection pressure, injectivity, residence time and injection rates. Excludes the injectant properties, available in <see cref="Utilization"/>.</param>
/// <param name="StartOilSaturation">The oil saturation at the start of CO₂ injection.</param>
/// <param name="DisplacementEfficiency">The microscopic displacement efficiency.</param>
/// <param name="ArealSweep">The areal sweep efficiency.</param>
/// <param name="VerticalSweep">The vertical sweep efficiency.</param>
/// <param name="RecoveryOoip">The overall recovery efficiency (OOIP basis).</param>
/// <param name="Koval">The effective viscosity ratio, heterogeneity, gravity modifier and K factor.</param>
/// <param name="WagRatio">The WAG ratio W — reservoir water volume / reservoir solvent volume (dimensionless, 0 = continuous CO₂).</param>
/// <param name="InjectivityRatio">The solvent injectivity relative to water (dimensionless).</param>
/// <param name="ThroughputTimeRatio">The solvent residence time relative to pure CO₂ (dimensionless).</param>
/// <param name="Utilization">The CO₂ storage and utilization — injectant density, volume factor, injected solvent and CO₂ utilization (<see cref="UtilizationReport"/>).</param>
public sealed record Co2PmEstimate(
    Co2FloodTiming Timing,
    Co2InjectionProcess Process,
    double StartOilSaturation,
    double DisplacementEfficiency,
    double ArealSweep,
    double VerticalSweep,
    double RecoveryOoip,
    EffectiveKoval Koval,
    double WagRatio,
    double InjectivityRatio,
    double ThroughputTimeRatio,
    UtilizationReport Utilization);

/// <summary>
/// The reservoir inputs a CO₂-EoR process estimate needs beyond those
/// <see cref="MinimumMiscibilityPressure.ByYelligMetcalfe"/>, <see cref="Utilization"/>,
/// <see cref="OilSwelling.SwellingFactor"/> and <see cref="WagRatio"/> take.
/// </summary>
/// <param name="ReservoirPressure">The reservoir pressure (psia).</param>
/// <param name="ReservoirTemperature">The reservoir temperature (°F).</param>
/// <param name="HydrocarbonPoreVolumeRb">The reservoir's hydrocarbon pore volume (bbl).</param>
/// <param name="OriginalOilInPlaceStb">The reservoir's original oil in place (STB).</param>
public sealed record Co2PmUtilizationInput(
    Pressure ReservoirPressure,
    Temperature ReservoirTemperature,
    double HydrocarbonPoreVolumeRb,
    double OriginalOilInPlaceStb);
