using Mimebex.Engineering.VFP.Abstractions;
using Mimebex.Engineering.VFP.Models;

namespace Mimebex.Engineering.VFP.Providers;

/// <summary>Local and stock-tank fluid state at one pressure.</summary>
/// <param name="State">Local fluid state for VFP pressure interpolation.</param>
/// <param name="StockTankOilRate">Stock-tank oil, in m³/s.</param>
/// <param name="StandardGasRate">Standard gas, in m³/s.</param>
/// <param name="LiquidVolumeRate">Local hydrocarbon liquid, in m³/s.</param>
/// <param name="GasVolumeRate">Local vapour, in m³/s.</param>
public sealed record EquilibriumFluidEvaluation(
    VfpFluidState State,
    double StockTankOilRate,
    double StandardGasRate,
    double LiquidVolumeRate,
    double GasVolumeRate)
{
    /// <summary>Condensate removed by standard separation, in m³/s.</summary>
    public double CondensateRate { get; init; }

    /// <summary>All stock-tank hydrocarbon liquid, in m³/s.</summary>
    public double TotalStockTankLiquidRate => StockTankOilRate + CondensateRate;
}
