using Mimebex.PO.Module.Udf.Category.GL;

namespace Mimebex.Tests.UdfGL;

public class UdfGLTests
{
    [Fact]
    public void ValveAndInjectionDesign_HandValues()
    {
        // Guo 13.42: Pvo = Pd/(1 − R) − R/(1 − R)·Pt = 950/0.9 − 500/9 = 1000 psi, and back.
        Assert.Equal(1000, ValveFunctions.OpeningPressure(950, 0.1, 500), 9);
        Assert.Equal(950, ValveFunctions.RequiredDomePressure(1000, 0.1, 500), 9);
        // Guo 13.43 with a spring: 800 + 100·0.9 = 890; without one Pvc = Pd.
        Assert.Equal(890, ValveFunctions.ClosingPressure(800, 0.1, 100), 9);
        Assert.Equal(800, ValveFunctions.ClosingPressure(800, 0.1), 9);
        // (800 − 300) SCF/STB · 1000 STB/d = 500 mscf/d, and the reverse.
        Assert.Equal(500, InjectionFunctions.GasVolume(800, 300, 1000), 9);
        Assert.Equal(800, InjectionFunctions.Efficiency(300, 500, 1000), 9);
        // 0.01875·0.65·1000/(540·0.9) psi/ft.
        Assert.Equal(0.01875 * 0.65 * 1000 / (540 * 0.9), InjectionFunctions.Gradient(0.65, 1000, 540, 0.9), 12);
    }

    [Fact]
    public void ThornhillCraver_DefaultsToNaturalGas_AndChokes()
    {
        // k = 1.28: b = (2/2.28)^(1.28/0.28) = 0.54937; P2/P1 = 0.4 is below b, so the flow is
        // choked at b: q = 1248·Cd·Ap·P1·√(k/((k−1)·SG·T)·(b^(2/k) − b^((k+1)/k))) ≈ 2372.35 mscf/d.
        var q = ValveFunctions.ThornhillCraver(0.8, 0.1, 1000, 400, 0.65, 600);
        Assert.Equal(2372.35, q, 2);
        Assert.Equal(q, ValveFunctions.ThornhillCraver(0.8, 0.1, 1000, 300, 0.65, 600, 1.28), 9);
    }

    [Fact]
    public void TestRack_RefersDomeChargeTo60F_WithAtmosphericTubing()
    {
        // A charge of 800 psia at 60 °F taken to 180 °F comes back to 800 at the rack, so
        // TRO = 800/0.8 − 0.25·14.696 = 996.326 psia.
        var pdDepth = ValveFunctions.DomePressure(800, 60, 180);
        Assert.True(pdDepth > 800);
        Assert.Equal(800, ValveFunctions.DomePressureSurface(pdDepth, 60, 180), 6);
        Assert.Equal(996.326, ValveFunctions.TestRackOpening(pdDepth, 180, 0.2), 5);
    }

    [Fact]
    public void OutOfRangeArguments_Throw()
    {
        Assert.Throws<ArgumentException>(() => ValveFunctions.OpeningPressure(950, 1.0, 500));
        Assert.Throws<ArgumentException>(() => ValveFunctions.Spread(800, 900));
        Assert.Throws<ArgumentException>(() => ValveFunctions.ThornhillCraver(0.8, 0.1, 1000, 400, 0.65, 600, 1.0));
        Assert.Throws<ArgumentException>(() => InjectionFunctions.GasVolume(200, 300, 1000));
    }
}
