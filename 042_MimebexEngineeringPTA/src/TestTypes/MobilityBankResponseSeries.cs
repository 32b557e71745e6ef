namespace Mimebex.Engineering.PTA.TestTypes;

/// <summary>
///     Mobility-bank response series: series points plus display data and unit labels.
/// </summary>
/// <param name="InjectionRate">Injection rate magnitude (STB/d).</param>
/// <param name="SignedRate">Signed rate (STB/d).</param>
/// <param name="MobilityRatio">Mobility ratio.</param>
/// <param name="StorativityRatio">Storativity ratio.</param>
/// <param name="FrontRadiusFt">Flood-front radius (ft).</param>
/// <param name="TimeUnit">Time axis label.</param>
/// <param name="PressureUnit">Pressure change ΔP and derivative label.</param>
/// <param name="RateUnit">Rate label.</param>
/// <param name="Points">Series points.</param>
public readonly record struct MobilityBankResponseSeries(
    double InjectionRate,
    double SignedRate,
    double MobilityRatio,
    double StorativityRatio,
    double FrontRadiusFt,
    string TimeUnit,
    string PressureUnit,
    string RateUnit,
    MobilityBankResponsePoint[] Points)
{
    /// <summary>Number of time points in the series.</summary>
    public int Count => Points.Length;
}
