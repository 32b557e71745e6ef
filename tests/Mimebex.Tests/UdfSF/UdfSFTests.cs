using Mimebex.PO.Module.Udf.Category.SF;

namespace Mimebex.Tests.UdfSF;

// Called through the functions' own methods (behind the licence gate); values worked by hand.
public class UdfSFTests
{
    [Fact]
    public void GasChokeRate_ReadmeStart_IsSonicInMmscfd()
    {
        // PO.SF.CH.Gas.Rate 1000 500 0.5 0.65 100 0.85 1.3: 500/1000 is below (2/2.3)^(1.3/0.3) =
        // 0.5457, so q = 879·0.85·0.19635·1000·√(1.3/(0.65·559.67)·0.34248) = 5132.3 mscf/d = 5.1323 mmscf/d.
        Assert.Equal(5.1323, SinglePhaseFunctions.GasRate(1000, 500, 0.5, 0.65, 100, 0.85, 1.3), 4);
        // Qg goes in as mmscf/d too: the sonic size for that rate is the 0.5 in choke.
        Assert.Equal(0.5, SinglePhaseFunctions.GasSize(5.1323, 1000, 0.65, 100, 0.85, 1.3), 4);
    }

    [Fact]
    public void Arguments_ReachTheEngineInTheirSlots()
    {
        // Weymouth 131,093.8 mscf/d shows as 131.094 mmscf/d, and 131.094 in gives 800 psia back.
        Assert.Equal(131.094, PipelineFunctions.GasRateWeymouth(1000, 800, 12, 10, 0.6, 60, 0.9, 1), 3);
        Assert.Equal(800, PipelineFunctions.GasOutletPressureWeymouth(131.09385, 1000, 12, 10, 0.6, 60, 0.9, 1), 2);
        // The sheet takes pipe_ID before pipe_length, the engine length before diameter:
        // 1000 bbl/d through 1000 ft of 4 in gives 0.29596 psi (4 ft of 1000 in would give ~0).
        Assert.Equal(0.29596, PipelineFunctions.LiquidDeltaP(1000, 62.4, 1, 4, 1000, 0.0006), 5);
        // Gilbert Pwh takes the rate first, Size the pressure first.
        Assert.Equal(500, CriticalFlowFunctions.GilbertPwh(803.9225, 0.5, 1000), 3);
        Assert.Equal(0.5, CriticalFlowFunctions.GilbertSize(500, 803.9225, 1000), 5);
    }

    [Fact]
    public void MissingOrOutOfRangeArguments_Throw_SoTheCellShowsAnError()
    {
        // A missing Cd arrives as 0, below the 0.3–2 discharge coefficient range.
        Assert.Throws<ArgumentOutOfRangeException>(() => SinglePhaseFunctions.GasRate(1000, 500, 0.5, 0.65, 100, 0, 1.3));
        // Downstream above upstream, and a water cut above 1.
        Assert.Throws<ArgumentOutOfRangeException>(() => SubcriticalFlowFunctions.SachdevaRate(500, 600, 0.5, 1000, 35, 0.75, 0, 100));
        Assert.Throws<ArgumentOutOfRangeException>(() => SubcriticalFlowFunctions.AshfordPierceRate(1000, 500, 0.5, 1000, 35, 0.75, 2, 100));
    }
}
