namespace Mimebex.Engineering.Thermodynamics.Experiments;

/// <summary>
/// A compositional black-oil PVT table: the EoS-side product a black-oil reservoir simulator
/// consumes for a characterized fluid. The Rs(p)/Bo(p)/Bg(p) rows come from the
/// differential-liberation (DLE) curve; the saturated <c>Bo</c> and total GOR come from an
/// EoS-side separator test.
/// </summary>
public sealed class CompositionalBlackOilTable
{
    /// <summary>
    /// Gas standard conditions: 15 °C / 1 atm.
    /// </summary>
    public const double GasStandardTemperature = 288.15;           // 15 °C in K
    /// <summary>
    /// These must equal the standard conditions in BlackOilTableBuilder.GasFormationVolumeFactor,
    /// which keeps its own copies. The Bg rows are computed there, not here.
    /// </summary>
    public const double GasStandardPressure = 101325d;                   // 1 atm in Pa

    /// <summary>Reservoir temperature (K)</summary>
    public double Temperature { get; }

    /// <summary>Bubble-point (saturation) pressure (Pa)</summary>
    public double BubblePointPressure { get; }

    /// <summary>Whether the bubble-point search converged; false flags a suspect table</summary>
    public bool SaturationConverged { get; }

    /// <summary>
    /// The name of the viscosity model used to compute the oil and gas viscosity columns.
    /// </summary>
    public string ViscosityModel { get; }

    /// <summary>Stock tank oil density, from the EoS separator test's last stage</summary>
    public double StockTankOilDensity { get; }

    /// <summary>Stock tank oil molar mass (g/mol)</summary>
    public double StockTankOilMolarMass { get; }

    /// <summary>
    /// Bo from the EoS separator test.
    /// </summary>
    public double SeparatorBo { get; }

    /// <summary>Residual-oil standard molar volume V_R.</summary>
    public double ResidualOilStandardMolarVolume { get; }

    /// <summary>
    /// Total (separator) GOR from the EoS separator test.
    /// </summary>
    public double SeparatorTotalGor { get; }

    /// <summary>
    /// How the undersaturated (higher-pressure) band of the table was produced.
    /// </summary>
    public BlackOilUndersaturatedBasis UndersaturatedBasis { get; }

    /// <summary>Ordered table rows, one per requested pressure</summary>
    public IReadOnlyList<CompositionalBlackOilRow> Rows { get; }

    /// <summary>
    /// Standard-conditions molar volume of the stock tank oil, derived from its density
    /// and molar mass; NaN when the density is missing/non-physical.
    /// </summary>
    public double StockTankOilMolarVolume =>
        StockTankOilDensity > 0 && double.IsFinite(StockTankOilDensity)
            ? StockTankOilMolarMass / StockTankOilDensity
            : double.NaN;

    /// <summary>
    /// Stores every value as given with no checks, so a non-converged or NaN bubble point is kept
    /// and SaturationConverged is the only flag. Being internal, only code in this assembly can
    /// build a table.
    /// </summary>
    internal CompositionalBlackOilTable(
        double temperature,
        double bubblePointPressure,
        bool saturationConverged,
        string viscosityModel,
        double stockTankOilDensity,
        double stockTankOilMolarMass,
        double separatorBo,
        double separatorTotalGor,
        BlackOilUndersaturatedBasis undersaturatedBasis,
        CompositionalBlackOilRow[] rows,
        double residualOilStandardMolarVolume)
    {
        ResidualOilStandardMolarVolume = residualOilStandardMolarVolume;

        Temperature = temperature;
        BubblePointPressure = bubblePointPressure;
        SaturationConverged = saturationConverged;
        ViscosityModel = viscosityModel;
        StockTankOilDensity = stockTankOilDensity;
        StockTankOilMolarMass = stockTankOilMolarMass;
        SeparatorBo = separatorBo;
        SeparatorTotalGor = separatorTotalGor;
        UndersaturatedBasis = undersaturatedBasis;
        // Rows is the caller's array itself, not a copy. Later writes to that array show through
        // Rows, so the array must not be changed after construction.
        Rows = rows;
    }
}
