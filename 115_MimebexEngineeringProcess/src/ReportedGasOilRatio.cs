namespace Mimebex.Engineering.Process;

/// <summary>
/// A gas-to-oil ratio as it is reported, carried in both its canonical unit and in
/// oilfield barrels.
///
/// The oilfield unit is the standard cubic foot of gas per stock-tank barrel of oil;
/// the canonical form is standard cubic metres of gas per cubic metre of oil. The
/// ratio carries its own number in each unit rather than one and a factor to the
/// other, so the number a specification quotes is the one reported.
/// </summary>
public sealed record ReportedGasOilRatio(double Sm3PerSm3, double ScfPerBarrel)
{
    /// <summary>The ratio in standard cubic metres of gas per cubic metre of oil.</summary>
    public double Sm3PerSm3 { get; init; } = Sm3PerSm3;

    /// <summary>The ratio in standard cubic feet of gas per stock-tank barrel of oil.</summary>
    public double ScfPerBarrel { get; init; } = ScfPerBarrel;
}
