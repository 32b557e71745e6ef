using Mimebex.Engineering.IPR;
using Mimebex.PO.Module.Udf.Category.IPR;

namespace Mimebex.Tests.UdfIPR;

public class UdfIPRTests
{
    [Fact]
    public void PssIndexAndGeneralizedVogel()
    {
        // J = 10·50/(141.2·1.2·(ln(745/0.3) − 0.75)) = 0.41754 STB/(psi·d).
        Assert.Equal(0.41754, PseudosteadyStateFunctions.ProdIndexPSS(10, 50, 1.2, 1, 745, 0.3, 0), 5);
        // Above Pb: J·(3000 − 2000); below: (5/9)·J·2000·(1 − 0.2·0.5 − 0.8·0.25) = 777.78.
        Assert.Equal(1777.778, PseudosteadyStateFunctions.FlowRatePSSVogel(1, 3000, 1000, 2000), 3);
        Assert.Equal(1000, SteadyStateFunctions.FlowRateSS(1, 3000, 2000), 9);
        Assert.Throws<ArgumentOutOfRangeException>(() => PseudosteadyStateFunctions.FlowRatePSS(1, 2000, 2500));
    }

    [Fact]
    public void TimeToPss_SheetOrderMapsToEachLibraryOrder()
    {
        // Oil, tDA = 0.1 on a circle: 0.2·1·1e-5·π·1000²·0.1/(0.000264·10) = 238.0 h.
        Assert.Equal(238.0, PseudosteadyStateFunctions.TimeToPSS(1000, 10, 1, 0.2, 1e-5), 1);
        // Gas: the sheet takes K before porosity, the library porosity before K.
        Assert.Equal(
            GasProduction.TimeToPseudosteadyState(1000, 0.2, 10, 1e-5, 0.02),
            GasProductionFunctions.TimeToPSSGas(1000, 10, 0.2, 1e-5, 0.02));
    }

    [Fact]
    public void FetkovichAndDrainageRadius()
    {
        // 0.001·(2000² − 1000²) = 3000; AOF 0.001·2000² = 4000.
        Assert.Equal(3000, PseudosteadyStateFunctions.FlowRatePSSFetkovich(0.001, 1, 2000, 1000), 6);
        Assert.Equal(4000, PseudosteadyStateFunctions.AofPSSFetkovich(0.001, 1, 2000), 6);
        // √(40·43560/π) = 744.7 ft.
        Assert.Equal(744.7, ProductionCommonFunctions.DrainageRadius(40), 1);
    }
}
