using Mimebex.Engineering.Frac.Design;
using Mimebex.Engineering.Frac.Geometry;
using Mimebex.Engineering.Frac.Leakoff;
using Mimebex.Engineering.Frac.Proppant;

namespace Mimebex.Tests.EngineeringFrac;

public class EngineeringFracTests
{
    // 20 bbl/min, 100 cP, G = 1e6 psi, h = 100 ft, ν = 0.25, 30 min.
    private const double Q = 20, Mu = 100, G = 1e6, H = 100, Nu = 0.25, T = 30;
    private const double QFt3PerMin = Q * 5.6146;

    [Fact]
    public void Carter_Leakoff_Volumes_Coefficients_AndEfficiency()
    {
        Assert.Equal(0.002 / 5, CarterLeakoff.LeakoffVelocityWithTau(0.002, 100, 75), 12);
        Assert.Throws<ArgumentException>(() => CarterLeakoff.LeakoffVelocityWithTau(0.002, 100, 100));
        Assert.Equal(0.01 + 0.04, CarterLeakoff.CumulativeLeakoffWithSpurt(0.002, 0.01, 100), 12);
        // 1e5 ft² · 0.04 ft = 4000 ft³ = 712.43 bbl.
        Assert.Equal(712.43, CarterLeakoff.TotalLeakoffVolume(0.002, 0, 1e5, 100), 2);

        // Howard & Fast, k in darcy: Cv = 0.0469·√(kφΔp/μ), Cc = 0.0374·Δp·√(kφct/μ).
        Assert.Equal(0.0148311, CarterLeakoff.ViscosityControlledCoefficient(1, 0.1, 1000, 1), 7);
        Assert.Equal(0.00118269, CarterLeakoff.CompressibilityControlledCoefficient(1, 0.1, 1e-5, 1000, 1), 8);
        Assert.Throws<ArgumentOutOfRangeException>(() => CarterLeakoff.ViscosityControlledCoefficient(1, 0.1, 0, 1));

        // Harmonic sums; Cw = 0 means no wall-building term.
        Assert.Equal(1 / 150.0, CarterLeakoff.TotalCoefficient(0.01, 0.02, 0), 12);
        Assert.Equal(1 / 175.0, CarterLeakoff.TotalCoefficient(0.01, 0.02, 0.04), 12);

        Assert.Equal(0.25, CarterLeakoff.FluidEfficiency(25, 100), 12);
        Assert.Throws<ArgumentException>(() => CarterLeakoff.FluidEfficiency(120, 100));
    }

    [Fact]
    public void UnifiedFractureDesign_Optimum_AndBranches()
    {
        // 100 000 lbm / (2.65·62.428) / 0.65 · (50/100) = 464.98 ft³.
        double v = UnifiedFractureDesign.ProppedVolumeInPay(100_000, 2.65, 0.35, 50, 100);
        Assert.Equal(464.977, v, 3);
        var r = UnifiedFractureDesign.Optimum(v, 60_000, 1, 1000, 50);
        Assert.Equal(1.115945, r.ProppantNumber, 6);                      // 2·60000·V / (1·1000²·50)
        Assert.Equal(2.260876, r.OptimalDimensionlessConductivity, 6);    // 1.6 + exp((−0.583 + 1.48 lnN)/(1 + 0.142 lnN))
        Assert.Equal(0.929457, r.MaximumDimensionlessProductivityIndex, 6);
        Assert.Equal(351.2797, r.OptimalFractureHalfLengthFeet, 4);       // √(kf·V / (2·Cf·k·h))
        Assert.Equal(0.158840, r.OptimalFractureWidthInches, 6);          // 12·√(Cf·k·V / (2·kf·h))
        // The pair reproduces Cf = kf·w / (k·xf).
        Assert.Equal(r.OptimalDimensionlessConductivity,
            UnifiedFractureDesign.DimensionlessConductivity(60_000, r.OptimalFractureWidthInches, 1, r.OptimalFractureHalfLengthFeet), 9);

        // Low branch 1/(0.99 − 0.5 ln N); constant 1.6 below 0.1; Cf = N above 10.
        Assert.Equal(0.401951, UnifiedFractureDesign.MaximumDimensionlessProductivityIndex(0.05), 6);
        Assert.Equal(1.6, UnifiedFractureDesign.OptimalDimensionlessConductivity(0.05));
        Assert.Equal(20.0, UnifiedFractureDesign.OptimalDimensionlessConductivity(20));
        Assert.Throws<ArgumentOutOfRangeException>(() => UnifiedFractureDesign.OptimalDimensionlessConductivity(0));
        Assert.Throws<ArgumentOutOfRangeException>(() => UnifiedFractureDesign.ProppedVolumeInPay(100_000, 2.65, 0.35, 120, 100));
        Assert.Throws<ArgumentOutOfRangeException>(() => UnifiedFractureDesign.ProppedVolumeInPay(0.5, 2.65, 0.35, 50, 100));
    }

    [Fact]
    public void Pkn_ClosedForms_NetPressure_AndVolume()
    {
        // Nordgren no-loss, consistent units: L = 0.68·(G·q³/((1−ν)μh⁴))^0.2·t^0.8, w = 2.5·((1−ν)μq²/(Gh))^0.2·t^0.2.
        Assert.Equal(1558.60, PKNModel.FractureLengthNoLoss(Q, Mu, H, G, Nu, T), 1);
        Assert.Equal(0.440926, PKNModel.FractureWidthNoLoss(Q, Mu, H, G, Nu, T), 5);
        // t_D = t / (π²·((1−ν)μq²/(32·C⁵·h·G))^(2/3)) with C per √s.
        Assert.Equal(1.481126, PKNModel.DimensionlessTime(Q, Mu, H, G, Nu, 0.003, T), 5);
        // High leakoff: L = q√t/(πCh); w = 4·(2(1−ν)μq²/(π³GCh))^(1/4)·t^(1/8).
        Assert.Equal(652.587, PKNModel.FractureLengthWithLeakoff(Q, Mu, H, G, Nu, 0.003, T), 3);
        Assert.Equal(0.255889, PKNModel.FractureWidthWithLeakoff(Q, Mu, H, G, Nu, 0.01, T), 5);
        // C = 0.001 gives t_D ≈ 0.038, outside the high-leakoff limit.
        Assert.Throws<ArgumentException>(() => PKNModel.FractureLengthWithLeakoff(Q, Mu, H, G, Nu, 0.001, T));

        // Carter: below the high-leakoff limit, width from its own length.
        double lc = PKNModel.FractureLengthCarter(Q, Mu, H, G, Nu, 0.01, T);
        Assert.InRange(lc, 0.9 * 195.776, 195.776);
        Assert.Equal(PKNModel.FractureWidth(2 * Q, Mu, lc, 2.5e6), PKNModel.FractureWidthCarter(Q, Mu, H, G, Nu, 0.01, T), 9);

        // 0.38·(Q·μ·L/E)^(1/4); p = G·w/((1−ν)h) = E'·w/(2h); V = (3π/16)·w·h·L.
        Assert.Equal(0.38 * Math.Pow(20 * 100 * 500 / 4e6, 0.25), PKNModel.FractureWidth(Q, Mu, 500, 4e6), 12);
        Assert.Equal(426.667, PKNModel.NetPressure(0.24, H, 4e6, Nu), 3);
        Assert.Equal(426.667, PKNModel.NetPressureFromPlaneMod(0.24, H, PKNModel.PlaneStrainModulus(4e6, Nu)), 3);
        Assert.Equal(104.91, PKNModel.FractureVolume(0.24, H, 500), 2);
        Assert.Throws<ArgumentOutOfRangeException>(() => PKNModel.PlaneStrainModulus(4e6, 0.5));
    }

    [Fact]
    public void Pkn_NordgrenNumerical_ReachesLargeTimeLimit_AndMatchesDimensionalLimit()
    {
        // Nordgren large-time limit: L_D = (2/π)·√t_D, W_D = √(2/π)·t_D^(1/8).
        var f = PKNModel.FractureNordgrenNumerical(1e4);
        Assert.Equal(2 / Math.PI * 100, f.Length, 63.66 * 0.015);
        Assert.Equal(Math.Sqrt(2 / Math.PI) * Math.Pow(1e4, 0.125), f.WellWidth, 2.523 * 0.015);
        Assert.Throws<ArgumentOutOfRangeException>(() => PKNModel.FractureNordgrenNumerical(double.NaN));

        // C = 0.01 gives t_D ≈ 82: close to Carter's length and the high-leakoff width.
        var g = PKNModel.FractureNordgrenNumerical(Q, Mu, H, G, Nu, 0.01, T);
        Assert.Equal(PKNModel.FractureLengthCarter(Q, Mu, H, G, Nu, 0.01, T), g.HalfLengthFeet, 184 * 0.02);
        Assert.Equal(0.255889, g.WellWidthInches, 0.255889 * 0.02);
    }

    [Fact]
    public void Kgd_VolumeBalance_Leakoff_Carter_AndProfile()
    {
        // No loss: L = 2qt/(π·h·w(L)), i.e. the (π/2)·w·h·L volume holds all of q·t.
        double l = KGDModel.FractureLengthNoLoss(Q, Mu, H, G, T);
        double w = KGDModel.FractureWidth(Q, Mu, l, H, G);
        Assert.Equal(QFt3PerMin * T / 5.6146, KGDModel.FractureVolume(w, H, l), 6);
        // w = (84/π·(1−ν)μqL²/(Gh))^(1/4), G = E/(2(1+ν)).
        Assert.Equal(0.409861, KGDModel.FractureWidthGeneral(Q, Mu, 500, H, 2.5e6, Nu), 5);
        // High leakoff: L = q√t/(2πhC), refused when K_u < 1.
        Assert.Equal(97.888, KGDModel.FractureLengthWithLeakoff(Q, Mu, H, G, 0.01, T), 3);
        Assert.Throws<ArgumentException>(() => KGDModel.FractureLengthWithLeakoff(Q, Mu, H, G, 0.001, T));
        // Carter: between the limits, and back at the no-loss length as C → 0.
        Assert.InRange(KGDModel.FractureLengthCarter(Q, Mu, H, G, 0.01, T), 0.9 * 97.888, 97.888);
        Assert.Equal(l, KGDModel.FractureLengthCarter(Q, Mu, H, G, 1e-5, T), l * 0.01);

        Assert.Equal(26.667, KGDModel.NetPressure(0.2, 500, 1.2e6), 3);     // 2·G·w/(3L)
        Assert.Equal(0.16, KGDModel.WidthAtPosition(0.2, 300, 500), 12);     // √(1 − 0.6²) = 0.8
        Assert.Equal(0.0, KGDModel.WidthAtPosition(0.2, 600, 500));
        Assert.Throws<ArgumentOutOfRangeException>(() => KGDModel.WidthAtPosition(0.2, -1, 500));
        Assert.Equal(1.8, KGDModel.DimensionlessKu(0.003, 100, 0.2), 12);
    }

    [Fact]
    public void Radial_VolumeBalance_Leakoff_Carter_AndPressure()
    {
        // No loss: (8/15)·π·w(R)·R² holds q·t.
        double r = RadialModel.FractureRadiusNoLoss(Q, Mu, G, T);
        double w = RadialModel.FractureWidth(Q, Mu, r, G);
        Assert.Equal(QFt3PerMin * T / 5.6146, RadialModel.FractureVolume(w, r), 6);
        Assert.Equal(0.173234, RadialModel.FractureWidth(Q, Mu, 100, G), 5);
        // High leakoff: R = (1/π)·(q²t/C²)^(1/4).
        Assert.Equal(78.9414, RadialModel.FractureRadiusWithLeakoff(Q, Mu, G, 0.01, T), 4);
        Assert.Throws<ArgumentException>(() => RadialModel.FractureRadiusWithLeakoff(Q, Mu, G, 0.001, T));
        Assert.InRange(RadialModel.FractureRadiusCarter(Q, Mu, G, 0.01, T), 0.9 * 78.9414, 78.9414);
        Assert.Equal(r, RadialModel.FractureRadiusCarter(Q, Mu, G, 1e-5, T), r * 0.01);

        // p = (π/8)·E'·w/R, the same from G and from E.
        Assert.Equal(335.103, RadialModel.NetPressure(0.24, 100, 1.6e6, Nu), 3);
        Assert.Equal(335.103, RadialModel.AverageNetPressure(0.24, 100, 4e6, Nu), 3);
        Assert.Equal(0.12, RadialModel.WidthAtRadius(0.24, 75, 100), 12);   // √(1 − r/R)
        Assert.Equal(1 - 0.0035 * 0.0035, RadialModel.WellboreCorrectionFactor(0.35, 100), 12);
        Assert.Throws<ArgumentException>(() => RadialModel.WellboreCorrectionFactor(150, 100));
    }

    [Fact]
    public void ProppantSettling_Stokes_Hindered_Wall_AndPowerLaw()
    {
        // vs = d²(ρp − ρf)g/(18μgc): 0.02 in sand (22.07 lb/gal) in 8.33 lb/gal, 100 cP → 0.45566 ft/min.
        double vs = ProppantSettling.StokesVelocity(0.02, 22.07, 8.33, 100);
        Assert.Equal(0.455657, vs, 5);
        Assert.Equal(vs, ProppantSettling.StokesVelocityField(0.02, 22.07 / 8.33, 1.0, 100), 9);
        Assert.Equal(0.0117366, ProppantSettling.ParticleReynoldsNumber(0.02, vs, 8.33, 100), 6);
        Assert.Equal(0.0, ProppantSettling.StokesVelocity(0.02, 8.0, 8.33, 100));
        // A 0.05 in grain in water falls far outside Re_p < 0.1.
        Assert.Throws<ArgumentOutOfRangeException>(() => ProppantSettling.StokesVelocity(0.05, 22.07, 8.33, 1));

        // Richardson–Zaki (1 − φ)^4.65 and packed limit; Faxén 1 − 2.104λ + 2.089λ³.
        Assert.Equal(0.354298, ProppantSettling.HinderedSettlingVelocity(1, 0.2), 6);
        Assert.Equal(0.0, ProppantSettling.HinderedSettlingVelocity(1, 0.64));
        Assert.Equal(0.791689, ProppantSettling.WallCorrectionFactor(0.02, 0.2), 6);
        Assert.Equal(vs * 0.791689, ProppantSettling.SettlingVelocityWithWallEffect(0.02, 22.07, 8.33, 100, 0.2), 6);

        // n = 1 with K = μ in lbf·s/ft² is Stokes; n = 0.5, K = 0.01: 3^-0.25·(1.25)^0.5·[d^1.5·Δρ/(18K)]² ft/s.
        Assert.Equal(vs, ProppantSettling.PowerLawSettlingVelocity(0.02, 22.07, 8.33, 100 * 2.0886e-5, 1), 9);
        Assert.Equal(0.0769417, ProppantSettling.PowerLawSettlingVelocity(0.02, 22.07, 8.33, 0.01, 0.5), 6);

        Assert.Equal(double.PositiveInfinity, ProppantSettling.TransportRatio(5, 0));
        Assert.Throws<ArgumentOutOfRangeException>(() => ProppantSettling.SettlingDistance(0.5, -1));
    }
}
