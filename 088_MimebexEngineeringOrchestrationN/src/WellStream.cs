/*
 * Holds a producing gas–oil ratio and a water cut, and converts an oil rate into liquid and gas
 * rates.
 */
using System;
using Mimebex.Engineering.Core.Measures;

namespace Mimebex.Engineering.Orchestration.Nodal;

public sealed class WellStream
{
    public WellStream(SolutionRelation producingGasOilRatio, double waterCut = 0d)
    {
        ArgumentNullException.ThrowIfNull(producingGasOilRatio);

        // A cut of one would divide by zero in LiquidRateAt.
        if (waterCut < 0d || waterCut >= 1d)
        {
            throw new ArgumentOutOfRangeException(nameof(waterCut), waterCut,
                "The water cut is the fraction of the liquid stream that is water, so it runs from "
                    + "zero to one. Got: " + waterCut);
        }

        ProducingGasOilRatio = producingGasOilRatio;
        WaterCut = waterCut;
    }

    public SolutionRelation ProducingGasOilRatio { get; }

    public double WaterCut { get; }

    /// <summary>
    /// Example: 800 bbl/d oil at cut 0.2 gives 1000 bbl/d liquid.
    /// </summary>
    public FlowRate LiquidRateAt(FlowRate oilRate)
        => FlowRate.FromBblPerD(oilRate.BblPerD / (1d - WaterCut));

    /// <summary>
    /// Example: 1000 bbl/d × 500 scf/stb ÷ 1e6 = 0.5 MMscf/d.
    /// </summary>
    public FlowRate GasRateAt(FlowRate oilRate)
        => FlowRate.FromMmscfPerD(oilRate.BblPerD * ProducingGasOilRatio.ScfPerStb / 1e6);

    /// <summary>
    /// The gas–oil ratio scaled by the oil share of the liquid.
    /// </summary>
    public double GasLiquidRatioScfPerLiquidBbl
        => ProducingGasOilRatio.ScfPerStb * (1d - WaterCut);
}
