using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.EoR.Polymer;

namespace Mimebex.Tests.EngineeringEoRPolymer;

public class EngineeringEoRPolymerTests
{
    private static Viscosity Cp(double v) => Viscosity.FromCP(v);

    // Swc 0.2, Sor 0.3, krw' 0.3, kro' 0.8, Corey exponents 2.
    private static readonly CoreyWaterOil Rock = new(0.2, 0.3, 0.3, 0.8, 2, 2);

    [Fact]
    public void Corey_RelPermAndWaterCut()
    {
        // Sw 0.45 -> Sn 0.5: krw = 0.3*0.25 = 0.075, kro = 0.8*0.25 = 0.2.
        Assert.Equal(0.075, FractionalFlow.CoreyKrw(0.45, Rock), 12);
        Assert.Equal(0.2, FractionalFlow.CoreyKro(0.45, Rock), 12);
        // fw = 1/(1 + 0.2*1/(0.075*10)) = 0.789474.
        Assert.Equal(0.789474, FractionalFlow.WaterCut(0.45, Cp(1), Cp(10), Rock), 6);
        Assert.Equal(1.0, FractionalFlow.WaterCut(0.7, Cp(1), Cp(10), Rock));
        Assert.Throws<ArgumentOutOfRangeException>(() => new CoreyWaterOil(0.5, 0.5, 0.3, 0.8, 2, 2));
    }

    [Fact]
    public void BulkRheology_FloryHugginsCarreauPowerLawArrhenius()
    {
        // 2000 ppm = 0.2 wt%: 1 + 1*0.2 + 0.5*0.04 = 1.22; with S^m = 0.5^-1 = 2 the increment doubles.
        var c = PolymerConcentration.FromPpm(2000);
        Assert.Equal(1.22, BulkRheology.ByFloryHuggins(Cp(1), c, 1, 0.5, 0).CP, 12);
        Assert.Equal(1.44, BulkRheology.ByFloryHuggins(Cp(1), c, 1, 0.5, 0, 0.5, -1).CP, 12);
        // Carreau: 1 + 19*(1 + 10^2)^(-0.25) = 6.9934.
        Assert.Equal(6.993400, BulkRheology.ByCarreau1972(Cp(20), Cp(1), 1, 0.5, 10).CP, 6);
        Assert.Throws<ArgumentOutOfRangeException>(() => BulkRheology.ByCarreau1972(Cp(1), Cp(2), 1, 0.5, 10));
        // Power law: 100*25^(-0.5) = 20 cP.
        Assert.Equal(20, BulkRheology.ByOstwaldDeWaele(100, 0.5, 25).CP, 10);
        // Arrhenius 20 kJ/mol from 20 C to 80 C: 10*exp(E/R*(1/353.15 - 1/293.15)) = 2.4805 cP.
        var hot = BulkRheology.ByArrhenius(Cp(10), Temperature.FromDegC(20), Temperature.FromDegC(80), 20000);
        Assert.Equal(2.48053, hot.CP, 4);
    }

    [Fact]
    public void ToddLongstaff_PartialMixing()
    {
        // omega 0.5: mu_p = sqrt(4*16) = 8, mu_w' = sqrt(4*1) = 2; 1/mu_w = 0.5/2 + 0.5/8 -> 3.2 cP.
        var r = Mixing.ByToddLongstaff1972(Cp(4), Cp(1), Cp(16), 0.5, 0.5);
        Assert.Equal(3.2, r.EffectiveWaterViscosity.CP, 10);
        Assert.Equal(8.0, r.EffectivePolymerViscosity.CP, 10);
        Assert.Equal(8.0, r.PolymerMultiplier, 10);
    }

    [Fact]
    public void Mobility_ResistanceAndPermeabilityReduction()
    {
        // (100/50)*(20/0.5) = 80.
        Assert.Equal(80, Mobility.ResistanceFactor(Cp(20), Cp(0.5), 50, 100), 10);
        Assert.Equal(4, Mobility.ResidualResistanceFactor(200, 50), 12);
        Assert.Throws<ArgumentOutOfRangeException>(() => Mobility.ResidualResistanceFactor(50, 200));
        // RK = 1 + (4 - 1)*0.5 = 2.5.
        Assert.Equal(2.5, Mobility.PermeabilityReduction(4, 0.0005, 0.001), 12);
    }

    [Fact]
    public void Retention_LangmuirDelayAndBreakthrough()
    {
        var c = PolymerConcentration.FromKgPerM3(1);
        // 0.001*1/(1 + 2*1) = 3.333e-4.
        Assert.Equal(0.001 / 3, Retention.ByLangmuir(c, 0.001, 2), 12);
        Assert.Equal(0.2, Retention.AccessiblePorosity(Porosity.FromFraction(0.25), 0.2).Fraction, 12);
        // D = 2650*(1 - 0.2)/0.2*0.0001 = 1.06 PV; breakthrough 1 - 0.1 + 1.06 = 1.96 PV.
        var rho = Density.FromKgPerM3(2650);
        var phi = Porosity.FromFraction(0.2);
        Assert.Equal(2.06, Retention.DelayFactor(phi, rho, 0.0001, 0, c), 10);
        Assert.Equal(1.96, Retention.PolymerBreakthroughPoreVolumes(phi, 0.1, rho, 0.0001, 0, c), 10);
    }

    [Fact]
    public void InSitu_ShearRateElasticIncrementAndOnset()
    {
        var v = InSituRheology.DarcyVelocityFromFtPerDay(1);
        var phi = Porosity.FromFraction(0.2);
        // 6*1.25*(0.3048/86400)/sqrt(100*9.869233e-16*0.2) = 188.324 1/s.
        double gamma = InSituRheology.EquivalentShearRate(v, 100, phi, 0.5);
        Assert.Equal(188.324, gamma, 3);
        // Bird: 50*(1 - e^-1) = 31.606 cP at tc*De = 1; nothing at or below the onset.
        Assert.Equal(31.606028, InSituRheology.ElasticIncrement(Cp(50), 100).CP, 6);
        Assert.Equal(0.0, InSituRheology.ElasticIncrement(Cp(50), 100, onsetDeborahNumber: 100).CP);
    }

    [Fact]
    public void Degradation_ShearHalfLifeAndStabilityScreen()
    {
        // 1 + 19*(10/40)^0.5 = 10.5 cP; at or below the critical rate nothing is lost.
        Assert.Equal(10.5, Degradation.RemainingAfterShear(Cp(20), Cp(1), 40, 10, 0.5).CP, 10);
        Assert.Equal(20, Degradation.RemainingAfterShear(Cp(20), Cp(1), 5, 10, 0.5).CP, 12);
        // Two half-lives: 1 + 19*0.25 = 5.75 cP.
        Assert.Equal(5.75, Degradation.ByHalfLife(Cp(20), Cp(1), 3652.5, 1826.25).CP, 10);
        Assert.Throws<ArgumentOutOfRangeException>(() => Degradation.ByHalfLife(Cp(1), Cp(2), 1, 1));

        Assert.Equal(ScreenVerdict.Pass, Degradation.HpamStability(Temperature.FromDegF(150)));
        Assert.Equal(ScreenVerdict.Caution, Degradation.HpamStability(Temperature.FromDegF(150), Salinity.FromPercent(6)));
        Assert.Equal(ScreenVerdict.Fail, Degradation.HpamStability(Temperature.FromDegF(210)));
    }

    [Fact]
    public void Injectivity_IndexHallAndMatrixFractureScreen()
    {
        var h = Length.FromFeet(10);
        var rw = Length.FromFeet(0.5);
        var re = Length.FromFeet(1000);
        // Field form J = 0.00708 k h / (mu ln(re/rw)) = 0.00708*1000/ln 2000 = 0.9315 bbl/d/psi.
        Assert.Equal(0.9315, Injectivity.Index(100, h, rw, re, Cp(1)), 3);
        Assert.Equal(0.025, Injectivity.Ratio(Cp(0.5), Cp(10), 2), 12);
        // q/(2 pi rw h) = 1000 bbl/d over 2.9186 m2 = 6.3048e-4 m/s.
        Assert.Equal(6.3048e-4, Injectivity.SandfaceDarcyVelocity(FlowRate.FromBblPerD(1000), h, rw).MPerS, 7);

        Assert.Equal(HallPlotSignature.ConsistentWithViscosity, Injectivity.InterpretHallSlope(2, 1, 2).Signature);
        Assert.Equal(HallPlotSignature.Plugging, Injectivity.InterpretHallSlope(3, 1, 2).Signature);
        Assert.Equal(HallPlotSignature.Fracturing, Injectivity.InterpretHallSlope(1.2, 1, 2).Signature);

        // 10 cP: J = 0.09317, so 500 bbl/d needs 5367 psi and 100 bbl/d 1073 psi against 2000 psi headroom.
        MatrixFractureScreen Screen(double q) => Injectivity.MatrixOrFracture(FlowRate.FromBblPerD(q),
            Pressure.FromPsi(3000), Pressure.FromPsi(5000), 100, h, rw, re, Cp(1), Cp(10));
        Assert.True(Screen(500).FracturesExpected);
        Assert.Equal(1073.3, Screen(100).RequiredDrawdownPsi, 0);
        Assert.Equal(InjectionMode.Matrix, Screen(100).Mode);
    }

    [Fact]
    public void Displacement_MobilityWelgeAndPope()
    {
        // (0.3/1)/(0.8/10) = 3.75 and its inverse.
        Assert.Equal(3.75, DisplacementDesign.MobilityRatio(Cp(1), Cp(10), 0.3, 0.8), 12);
        Assert.Equal(3.75, DisplacementDesign.TargetViscosity(1.0, Cp(10), 0.3, 0.8).CP, 12);

        // Corey n = 2, equal end points and viscosities: fw = s^2/(s^2 + (1-s)^2), tangent at
        // s = 1/sqrt2 gives breakthrough at 0.4142 PV; at 1 PV fw'(Sw) = 1 at s = 0.8406, so
        // recovery = 0.5*0.8406 + (1 - fw) = 0.4550 PV.
        var rock = new CoreyWaterOil(0.2, 0.3, 1, 1, 2, 2);
        Assert.Equal(0.3, DisplacementDesign.RecoveryPoreVolumes(0.3, Cp(1), Cp(1), rock), 12);
        Assert.Equal(0.4550, DisplacementDesign.RecoveryPoreVolumes(1.0, Cp(1), Cp(1), rock), 3);

        // Linear polymer curve (n = 1, mu_p = mu_o): fw/(Sw + D) peaks at Sw = 0.7, so with
        // D = 0.15 - 0.05 the polymer front arrives at 0.7 + 0.1 = 0.8 PV.
        var linear = new CoreyWaterOil(0.2, 0.3, 1, 1, 1, 1);
        var pope = DisplacementDesign.ByPope1980(Cp(10), Cp(1), Cp(10), linear, 0.15, 0.05);
        Assert.Equal(0.7, pope.PolymerFrontSaturation, 9);
        Assert.Equal(0.8, pope.PolymerFrontPoreVolumes, 9);
        Assert.True(pope.OilBankPoreVolumes <= pope.PolymerFrontPoreVolumes);
    }

    [Fact]
    public void Predictive_DyesSweepVerticalSweepAndEstimate()
    {
        // Dyes fit at M = 1: 0.54602 + 0.03171 + 0.30223/e - 0.00510 = 0.68382; M = 20 clamps to 10.
        Assert.Equal(0.683816, PredictiveModel.ArealSweepAtBreakthroughFiveSpot(1), 6);
        Assert.Equal(0.498236, PredictiveModel.ArealSweepAtBreakthroughFiveSpot(20), 6);
        Assert.Equal(0.683816 + 0.2749, PredictiveModel.ArealSweepByDyes1954(1, Math.E), 6);

        // Qi/QiBT = 1 + integral of E_ABT/E_A dx; linear (slope E_ABT) once fully swept (x > 2.98).
        Assert.Equal(1.0, PredictiveModel.SweptZoneInjectionRatio(0.7, 1), 12);
        Assert.Equal(1.8723251, PredictiveModel.SweptZoneInjectionRatio(0.7, 2), 6);
        Assert.Equal(4.0100008, PredictiveModel.SweptZoneInjectionRatio(0.7, 5), 6);
        Assert.Throws<ArgumentOutOfRangeException>(() => PredictiveModel.SweptZoneInjectionRatio(0.7, 0.5));

        // Homogeneous: min(1, PV). Before any layer fills the mean rises by exactly the injected PV.
        Assert.Equal(0.5, PredictiveModel.VerticalSweep(0, 5, 0.5), 12);
        Assert.Equal(0.2, PredictiveModel.VerticalSweep(0.5, 1, 0.2), 9);
        Assert.True(PredictiveModel.VerticalSweep(0.7, 10, 1) < PredictiveModel.VerticalSweep(0.7, 1, 1));

        // Half the required slug gives half the polymer increment; throughput time = 1/injectivity ratio.
        var full = PredictiveModel.ByDoeStyle(Cp(10), Cp(0.5), Cp(20), Rock, 0.6, 1, 0.3, 0, 0.25);
        var half = PredictiveModel.ByDoeStyle(Cp(10), Cp(0.5), Cp(20), Rock, 0.6, 1, 0.1, 0.2, 0.25);
        Assert.True(full.IncrementalOoip > 0);
        Assert.Equal(full.PolymerRecoveryOoip - full.WaterfloodRecoveryOoip, full.IncrementalOoip, 12);
        Assert.Equal(0.5, half.SlugFactor, 12);
        Assert.Equal(0.5 * full.IncrementalOoip, half.IncrementalOoip, 12);
        Assert.Equal(4, half.ThroughputTimeRatio, 12);
    }

    [Fact]
    public void Screening_Taber1997PolymerRows()
    {
        PolymerScreen Run(double api, double muo, double tF, Salinity? s = null) => Screening.ByTaber1997(
            api, Cp(muo), 0.75, ReservoirLithology.Sandstone, 500, Length.FromFeet(5000), Temperature.FromDegF(tF), s);
        var pass = Run(25, 50, 150);
        Assert.Equal(ScreenVerdict.Pass, pass.Overall);
        Assert.Equal(7, pass.Criteria.Count);
        Assert.Equal(ScreenVerdict.Pass, Run(25, 150, 150).Overall);
        Assert.Equal(ScreenVerdict.Fail, Run(25, 151, 150).Overall);
        Assert.Equal(ScreenVerdict.Caution, Run(25, 50, 180).Overall);
        Assert.Equal(ScreenVerdict.Fail, Run(25, 50, 210).Overall);
        var salty = Run(25, 50, 150, Salinity.FromPercent(6));
        Assert.Equal(8, salty.Criteria.Count);
        Assert.Equal(ScreenVerdict.Caution, salty.Overall);
    }
}
