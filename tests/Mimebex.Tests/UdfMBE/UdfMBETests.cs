using Mimebex.PO.Module.Udf.Category.MBE.Aquifer;
using Mimebex.PO.Module.Udf.Category.MBE.DriveIndices;
using Mimebex.PO.Module.Udf.Category.MBE.GasMBE;
using Mimebex.PO.Module.Udf.Category.MBE.OilMBE;
using Mimebex.PO.Module.Udf.Category.MBE.Withdrawal;

namespace Mimebex.Tests.UdfMBE;

public class UdfMBETests
{
    [Fact]
    public void OilAndGasBalance_GiveOoipAndOgip()
    {
        // F = 1e6·(1.2 + 300·0.001) + 1e5·1 = 1.6e6 bbl; N = F/Et = 1.6e6/0.08 = 2e7 STB.
        var f = WithdrawalFunctions.ForOilReservoir(1e6, 1.2, 800, 500, 0.001, 1e5, 1.0);
        Assert.Equal(1.6e6, f, 6);
        Assert.Equal(2e7, OilMbeFunctions.EstimateOOIP(f, 0.08), 3);
        // G = Gp·(pi/zi)/(pi/zi − p/z) = 10·5000/(5000 − 4000) = 50.
        Assert.Equal(50, GasMbeFunctions.EstimateOGIP(4000, 1, 5000, 1, 10), 9);
    }

    [Fact]
    public void ColumnResults_SpillInDocumentedOrder()
    {
        // F/Eo = N + N·m·Eg/Eo with N = 1e7, m = 0.5: Eg/Eo = 1, 2 give F/Eo = 1.5e7, 2e7.
        var nm = OilMbeFunctions.EstimateNAndM([1.5e5, 4e5], [0.01, 0.02], [0.01, 0.04]);
        Assert.Equal(1e7, nm[0], 3);
        Assert.Equal(0.5, nm[1], 9);

        // N·Eo = 1e6, N·m·Eg = 1e6, We = 1e5, N·Efw = 1e5 over F = 2.2e6; sum 1.
        var all = DriveIndicesFunctions.CalculateAll(1e7, 0.1, 0.5, 0.2, 0.01, 1e5, 2.2e6);
        Assert.Equal(new[] { 1 / 2.2, 1 / 2.2, 1 / 22.0, 1 / 22.0, 1.0 }, all, (a, b) => Math.Abs(a - b) < 1e-12);

        // Schilthuis: drops 0, 100, 200 psi over 100-d steps, C = 10 → 0, 10·5000, 10·20000.
        var we = AquiferFunctions.SchilthuisCumulativeInflux(10, 3000, [3000, 2900, 2800], [0, 100, 200]);
        Assert.Equal(new[] { 0.0, 5e4, 2e5 }, we);
    }

    [Fact]
    public void Aquifer_ArgumentsReachTheirOwnSlots()
    {
        // Linear J = 0.003381·k·h·w/(μw·L) = 0.003381·100·10·500/(0.5·2000) = 1.6905.
        Assert.Equal(1.6905, AquiferFunctions.FetkovichProductivityIndexLinear(100, 10, 0.5, 500, 2000), 9);

        // Fetkovich step: pa = 200, drive 200 − (200+180)/2 = 10, gain 1 − e^(−10·200·100/1e6).
        var fet = AquiferFunctions.FetkovichCumulativeInflux(1e6, 10, 200, [200, 180], [0, 100]);
        Assert.Equal(1e6 * (1 - Math.Exp(-0.2)) * 10 / 200, fet[1], 6);

        // tD = 0.006328·k·t/(φ·μw·ct·rr²) = 0.006328·100·365/(0.2·0.5·1e-5·2000²) = 57.743.
        Assert.Equal(57.743, AquiferFunctions.VehDimensionlessTime(100, 365, 0.2, 0.5, 1e-5, 2000), 9);
    }

    [Fact]
    public void VehInflux_OmittedReD_IsInfiniteAquifer()
    {
        // Edwardson at tD = 1: (1.12838 + 1.19328 + 0.269872 + 0.00855294)/(1 + 0.616599 + 0.0413008).
        var wd = 2.60008494 / 1.6578998;
        Assert.Equal(100 * 10 * wd, AquiferFunctions.VehCumulativeInflux(100, [10], [1])[0], 9);
    }

    [Fact]
    public void OutOfRangeArguments_Throw()
    {
        // p/z not below pi/zi: no OGIP estimate.
        Assert.Throws<ArgumentException>(() => GasMbeFunctions.EstimateOGIP(5000, 1, 5000, 1, 10));
        Assert.Throws<ArgumentOutOfRangeException>(() => GasMbeFunctions.PoverZ(3000, 0));
        Assert.Throws<ArgumentException>(() => AquiferFunctions.VehCumulativeInflux(100, [10], [1], 1.0));
    }
}
