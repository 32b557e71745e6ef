using Mimebex.PO.Module.Udf.Category.FA;

namespace Mimebex.Tests.UdfFA;

public class UdfFATests
{
    [Fact]
    public void HydrateTeq_TowlerMokhatabAtThousandPsia()
    {
        // 13.47·ln1000 + 34.27·ln0.8 − 1.675·ln1000·ln0.8 − 20.35 = 67.63 °F (the description's example).
        Assert.Equal(67.632, HydrateFunctions.EquilibriumTemperature(1000, 0.8), 3);
        // Inverse at 60 °F, SG 0.7: exp((60 + 12.223 + 20.35)/(13.47 + 0.597)) = 721.0 psia.
        Assert.Equal(721.03, HydrateFunctions.EquilibriumPressure(60, 0.7), 2);
        // Methanol: W = 100·24.29·32.04/(2335 + 24.29·32.04) ≈ 25 %.
        Assert.Equal(25.0, HydrateFunctions.ConcentrationMethanol(24.29), 2);
        Assert.Throws<ArgumentException>(() => HydrateFunctions.EquilibriumTemperature(0, 0.8));
    }

    [Fact]
    public void Corrosion_RateTakesTFirst_FugacityTakesPco2First()
    {
        // de Waard-Milliams at 140 °F (333.15 K) and 1 bar: 10^(5.8 − 1710/333.15) = 4.647 mm/yr.
        Assert.Equal(4.647, CorrosionFunctions.Co2Rate(140, 14.5038), 3);
        // 114.7·(1 − 0.0031·(114.7 − 14.7)/559.67) = 114.636 psia.
        Assert.Equal(114.636, CorrosionFunctions.Co2Fugacity(114.7, 100), 3);
        Assert.Equal("Severe", CorrosionFunctions.Severity(0.25));
    }

    [Fact]
    public void Erosion_Api14eChainAndRiskBands()
    {
        // 50·0.4 + 5·0.6 = 23 lb/ft3; 100/√25 = 20 ft/s.
        Assert.Equal(23, ErosionFunctions.MixtureDensity(50, 5, 0.6), 9);
        Assert.Equal(20, ErosionFunctions.Velocity(25, 100), 9);
        // A 6 in pipe has 0.19635 ft2, so 0.19635 ft3/s moves at 1 ft/s, and back to 6 in.
        var q = Math.PI / 4 * 0.25;
        Assert.Equal(1.0, ErosionFunctions.MixtureVelocity(q / 2, q / 2, 6), 9);
        Assert.Equal(6.0, ErosionFunctions.MinDiameter(q, 1.0), 9);
        // Solids, intermittent, corrosive: 75 + 25 − 25.
        Assert.Equal(75, ErosionFunctions.CFactor(true, false, true));
        // Exactly at the limit falls in the redesign band.
        Assert.Equal("High Risk - Redesign Required", ErosionFunctions.Risk(ErosionFunctions.Ratio(20, 20)));
        Assert.Throws<ArgumentException>(() => ErosionFunctions.Ratio(10, 0));
    }
}
