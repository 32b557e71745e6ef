using Mimebex.PO.Module.Udf.Category.Frac;

namespace Mimebex.Tests.UdfFrac;

public class UdfFracTests
{
    [Fact]
    public void Well_CfdAndPratsEquivalentSkin()
    {
        // Cfd = 100000·0.02/(1·500) = 4; r'w = 500/(π/4 + 2) = 179.5 ft; s = −ln(179.5/0.3) = −6.394.
        Assert.Equal(4, WellFunctions.DimensionlessConductivity(100000, 0.02, 1, 500), 9);
        Assert.Equal(-6.3942, WellFunctions.EquivalentSkinFactor(500, 0.02, 100000, 1, 0.3), 4);
    }

    [Fact]
    public void Geometry_WidthAndVolumes()
    {
        // 0.38·(20·100·500/4e6)^0.25 = 0.2687 in.
        Assert.Equal(0.2687, GeometryFunctions.PKN_Width(20, 100, 500, 4e6), 4);
        // One PKN wing: (3π/16)·(0.24/12)·100·500/5.6146 = 104.91 bbl; KGD both wings: (π/2)·(0.2/12)·100·500/5.6146 = 233.14 bbl.
        Assert.Equal(104.91, GeometryFunctions.PKN_Volume(0.24, 100, 500), 2);
        Assert.Equal(233.14, GeometryFunctions.KGD_Volume(0.2, 100, 500), 2);
    }

    [Fact]
    public void Leakoff_CarterVolumeAndHowardFastCv()
    {
        // 2·0.002·√100 = 0.04 ft; over 100,000 ft2 that is 4000 ft3 = 712.43 bbl.
        Assert.Equal(0.04, LeakoffFunctions.CumulativeLeakoff(0.002, 0, 100), 9);
        Assert.Equal(712.43, LeakoffFunctions.TotalLeakoffVolume(0.002, 0, 100000, 100), 2);
        // Cv = 0.0469·√(0.001 D·0.1·1000 psi/1 cP) = 0.014831 ft/√min.
        Assert.Equal(0.014831, LeakoffFunctions.ViscosityControlledCoefficient(1, 0.1, 1000, 1), 6);
    }

    [Fact]
    public void Proppant_StokesFieldUnitsAndRegimeLimit()
    {
        // vs = d²·Δρ·g/(18μ): (0.02/12 ft)²·(1.65·8.33·7.4805 lb/ft3)·32.174/(18·0.0672 lb/ft·s)·60 = 0.4558 ft/min.
        Assert.Equal(0.4558, ProppantFunctions.StokesVelocityField(0.02, 2.65, 1.0, 100), 3);
        // A 0.04 in grain in 1 cP water falls far outside Re_p < 0.1 and is refused.
        Assert.Throws<ArgumentOutOfRangeException>(() => ProppantFunctions.StokesVelocityField(0.04, 2.65, 1.0, 1));
    }
}
