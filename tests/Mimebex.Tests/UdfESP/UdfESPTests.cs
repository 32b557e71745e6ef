using Mimebex.PO.Module.Udf.Category.ESP;

namespace Mimebex.Tests.UdfESP;

public class UdfESPTests
{
    private static readonly double[] CurveQ = [1000, 2000, 3000];
    private static readonly double[] CurveHead = [50, 40, 30];

    [Fact]
    public void HydraulicHp_BarrelAndGallonFormsAgree()
    {
        // 1000 bbl/d = 29.1667 gpm; 29.1667·5000·1/3960 = 36.827 hp.
        double gpm = 1000 * 42.0 / 1440;
        Assert.Equal(gpm * 5000 / 3960, PumpFunctions.HydraulicHp(1000, 5000, 1), 9);
        Assert.Equal(PumpFunctions.HydraulicHp(1000, 5000, 1), PumpFunctions.HydraulicHpGpm(gpm, 5000, 1), 9);
        // 70 % efficiency: BHP = HHP/0.7; a percentage is refused.
        Assert.Equal(gpm * 5000 / 3960 / 0.7, PumpFunctions.BrakeHpFromRate(1000, 5000, 1, 0.7), 9);
        Assert.Throws<ArgumentException>(() => PumpFunctions.BrakeHp(36.8, 70));
    }

    [Fact]
    public void GasVoidFull_KeepsBgAndBwInTheirSlots()
    {
        // Free gas 1000·(800 - 600)·0.005 = 1000 rcf/d = 178.09 bbl/d; liquid 1000·1.2 + 500·1.0 = 1700 bbl/d.
        double gas = 1000 / 5.615;
        Assert.Equal(gas / (gas + 1700), GasFunctions.GasVoidFractionFull(1000, 500, 800, 600, 1.2, 1.0, 0.005), 12);
    }

    [Fact]
    public void CurveHead_ExtrapolatesOnlyWhenAsked()
    {
        // A natural spline through collinear points is the line itself.
        Assert.Equal(45, CurveFunctions.CurveHead(1500, CurveQ, CurveHead), 9);
        Assert.Throws<ArgumentOutOfRangeException>(() => CurveFunctions.CurveHead(3500, CurveQ, CurveHead));
        Assert.Equal(25, CurveFunctions.CurveHead(3500, CurveQ, CurveHead, extrapolate: true), 9);
        Assert.Throws<ArgumentException>(() => CurveFunctions.CurveHead(1500, CurveQ, [50, 40]));
    }

    [Fact]
    public void CatalogueRange_SpillsFirstAndLastAcrossARow()
    {
        Assert.Equal([1000, 3000], CurveFunctions.CurveCatalogueRange(CurveQ));
        Assert.Throws<ArgumentException>(() => CurveFunctions.CurveCatalogueRange([3000, 1000]));
    }
}
