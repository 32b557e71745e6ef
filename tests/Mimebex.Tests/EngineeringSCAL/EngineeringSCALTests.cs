using Mimebex.Engineering.Core.Exceptions;
using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.SCAL.CapillaryPressure;
using Mimebex.Engineering.SCAL.GasCondensate;
using Mimebex.Engineering.SCAL.GasOil;
using Mimebex.Engineering.SCAL.Rock;
using Mimebex.Engineering.SCAL.ThreePhase;
using Mimebex.Engineering.SCAL.WaterOil;
using Mimebex.Engineering.SCAL.Welge;

namespace Mimebex.Tests.EngineeringSCAL;

public class EngineeringSCALTests
{
    // Corey water-oil: Swi = Sorw = 0.2, Krow(Swi) 0.8, No 2, Krw(Sorw) 0.3, Nw 2.
    private static CoreyWaterOilRelPerm Corey() => new(0.2, 0.2, 0.8, 2, 0.3, 2);
    // Honarpour sandstone gas-oil: Sgc 0.05, Swi 0.2, Sorg 0.1, Krg(Sorg) 0.8.
    private static HonarpourGasOilSandRelPerm HonarpourGo() => new(0.05, 0.2, 0.1, 0.8);

    [Fact]
    public void Corey_PowerLawOnNormalisedSaturation()
    {
        // Sw 0.4 → Swn = 1/3: Krw = 0.3/9, Krow = 0.8·(2/3)².
        Assert.Equal(0.033333, Corey().Krw(0.4), 6);
        Assert.Equal(0.355556, Corey().Krow(0.4), 6);
        Assert.Throws<ArgumentOutOfRangeException>(() => Corey().Krw(0.85));
        Assert.Throws<ArgumentException>(() => new CoreyWaterOilRelPerm(0.5, 0.5, 0.8, 2, 0.3, 2));
    }

    [Fact]
    public void Let_EqualsHalfEndpointAtMidpointForSymmetricShape()
    {
        var let = new LetWaterOilRelPerm(0.2, 0.2, 0.9, 2, 1, 2, 0.4, 2, 1, 2);
        Assert.Equal(0.2, let.Krw(0.5), 12);
        // Swn 0.25: 0.75² / (0.75² + 0.25²) = 0.9.
        Assert.Equal(0.81, let.Krow(0.35), 12);
    }

    [Fact]
    public void Honarpour_WaterOil_PublishedForms()
    {
        // Sandstone Krow: 0.76067·[(So/(1−Swi) − Sor)/(1 − Sor)]^1.8·[(So − Sor)/(1 − Swi − Sor)]² + 2.6318·φ·(1 − Sor)(So − Sor).
        Assert.Equal(0.187234, new HonarpourWaterWetSandRelPerm(0.2, 0.2, 0.2).Krow(0.5), 6);
        // Water-wet sandstone Krw: 0.035388·Swn − 0.010874·[(Sw − Sor)/(1 − Swi − Sor)]^2.9 + 0.56556·Sw^3.6·(Sw − Swi).
        Assert.Equal(0.030230, new HonarpourWaterWetSandRelPerm(0.2, 0.2, 0.2).Krw(0.5), 6);
        // Carbonate Krow: 1.2624·(So − Sor)/(1 − Sor)·[(So − Sor)/(1 − Swi − Sor)]².
        Assert.Equal(0.11835, new HonarpourInterWetCarbRelPerm(0.2, 0.2).Krow(0.5), 9);
    }

    [Fact]
    public void Honarpour_GasOil_SandAndCarbonate()
    {
        // Krg = 1.1072·(ΔSg/(1−Swi))²·Krg* + 2.7794·Sorg·ΔSg/(1−Swi)·Krg* with ΔSg/(1−Swi) = 0.5.
        Assert.Equal(0.332616, HonarpourGo().Krg(0.45), 6);
        Assert.Equal(0, HonarpourGo().Krg(0.05));
        // Carbonate Krog = 0.93752·(So/(1−Swi))⁴·((So−Sorg)/(1−Swi−Sorg))², So = 0.5.
        Assert.Equal(0.046712, new HonarpourGasOilCarbRelPerm(0.05, 0.2, 0.1, 0.8, 100, 0.2).Krog(0.3), 6);
        // Sg above 1 − Swi − Sorg is out of range.
        Assert.Throws<ArgumentOutOfRangeException>(() => HonarpourGo().Krog(0.75));
    }

    [Fact]
    public void IbrKoed_EndpointsAndSwcRule()
    {
        var ww = new IbrKoedWaterWetSandRelPerm(0.25, 0.2, 0.2, 0.2, 100);
        Assert.Equal(0, ww.Krw(0.25));
        Assert.Equal(1, ww.Krow(0.25));
        // Swc is part of Swi, so it cannot exceed it.
        Assert.Throws<ArgumentOutOfRangeException>(() => new IbrKoedWaterWetSandRelPerm(0.2, 0.2, 0.25, 0.2, 100));
        var gc = new IbrKoedGasCondRelPerm(0.05, 0.2);
        Assert.Equal(0, gc.Krg(0.05));
        Assert.Equal(0, gc.Krcg(0.8));
    }

    [Fact]
    public void BrooksCorey_PcAndInverse()
    {
        var bc = new BrooksCoreyCapPress(0.2, 2, 2);
        // Se = 0.25: Pc = Pd·Se^(−1/λ) = 4.
        Assert.Equal(4, bc.Pc(0.4), 12);
        Assert.Equal(0.4, bc.Sw(4), 12);
        Assert.Equal(2, bc.Pc(1.0), 12);
        Assert.Equal(1.0, bc.Sw(1.5));
        Assert.True(double.IsPositiveInfinity(bc.Pc(0.2)));
        Assert.Throws<ArgumentOutOfRangeException>(() => bc.Pc(0.1));
    }

    [Fact]
    public void VanGenuchten_PcAndInverse()
    {
        var vg = new VanGenuchtenCapPress(0.2, 0.5, 2);
        // Se = 0.25, m = 0.5: Pc = (1/α)·(Se^(−1/m) − 1)^(1/n) = 2·√15.
        Assert.Equal(7.745967, vg.Pc(0.4), 6);
        Assert.Equal(0.4, vg.Sw(2 * Math.Sqrt(15)), 9);
        Assert.Equal(0, vg.Pc(1.0));
    }

    [Fact]
    public void LeverettJ_MatchesFieldUnitForm()
    {
        // J = 0.2166·Pc·√(k/φ)/σ in psi, md, dyne/cm (68947.6 dyne/cm² per psi × √9.869e-12 cm² per md).
        var j = new LeverettJFunction(100, 0.2, 25);
        Assert.Equal(0.19373, j.J(1), 4);
        Assert.Equal(3, j.Pc(j.J(3)), 9);
        Assert.Throws<ArgumentOutOfRangeException>(() => new LeverettJFunction(100, 0.2, 25, 0));
    }

    [Fact]
    public void CapillaryPressureTable_InterpolatesAndRejectsBadData()
    {
        var t = new CapillaryPressureTable([0.5, 0.2, 1.0], [4, 10, 0]);
        Assert.Equal(7, t.Pc(0.35), 12);
        Assert.Equal(0, t.Pc(1.0));
        Assert.Throws<ArgumentException>(() => new CapillaryPressureTable([0.2, 0.5], [4, 10]));
        Assert.Throws<ArgumentException>(() => new CapillaryPressureTable([0.2, 0.2, 0.5], [10, 9, 4]));
    }

    [Fact]
    public void SaturationHeight_BuoyancyBalance()
    {
        var sh = new SaturationHeight(new BrooksCoreyCapPress(0.2, 1, 2),
            Density.FromKgPerM3(1000), Density.FromKgPerM3(700));
        // h = Pc / (Δρ·g): 1 psi / (300 kg/m³ · 9.80665 m/s²) = 2.3436 m = 7.6889 ft.
        Assert.Equal(7.6889, sh.Height(1.0)!.Value, 4);
        // Four times the height gives Pc 4 psi → Se = (1/4)² → Sw = 0.2 + 0.0625·0.8.
        Assert.Equal(0.25, sh.Saturation(4 * 7.688862), 5);
        Assert.Equal(1.0, sh.Saturation(0));
        Assert.Throws<ArgumentOutOfRangeException>(() => sh.Saturation(-1));
        Assert.Throws<PhysicsConstraintException>(() => new SaturationHeight(new BrooksCoreyCapPress(0.2, 1, 2),
            Density.FromKgPerM3(700), Density.FromKgPerM3(1000)));
    }

    [Fact]
    public void Newman_Sandstone()
    {
        // 97.32e-6 / (1 + 55.8721·φ)^1.42859 at φ = 0.2.
        var c = RockCompressibility.ForSandstonesByNewman(Porosity.FromFraction(0.2));
        Assert.Equal(2.7387e-6, c.PerPsi(), 9);
        Assert.Throws<ArgumentOutOfRangeException>(() => RockCompressibility.ForSandstonesByNewman(Porosity.FromFraction(0.6)));
    }

    [Fact]
    public void StoneII_CombinesTwoPhaseCurves()
    {
        var s2 = new StoneIIRelPerm(Corey(), HonarpourGo(), 0.2, 0.2, 0.05, 0.3);
        // Krow 0.35556, Krw 0.03333, Krog 0.15880, Krg 0.07283 at Sw 0.4, Sg 0.2:
        // 0.8·[(Krow/0.8 + Krw)(Krog/0.8 + Krg) − Krw − Krg].
        Assert.Equal(0.018779, s2.Kro(0.4, 0.2), 6);
        // No gas: the two-phase water-oil value.
        Assert.Equal(0.355556, s2.Kro(0.4, 0), 6);
        Assert.Throws<ArgumentException>(() => s2.Kro(0.7, 0.4));
    }

    [Fact]
    public void StoneI_NormalisedProduct_AndZeroBelowSom()
    {
        var s1 = new StoneIRelPerm(Corey(), HonarpourGo(), 0.1, 0.2, 0.2, 0.05, 0.3);
        // So* / [(1 − Sw*)(1 − Sg*)] · Krow · Krog / Krog(Sgc) with denominator 1 − Swi − Som = 0.7.
        Assert.Equal(0.072387, s1.Kro(0.4, 0.2), 6);
        Assert.Equal(0, s1.Kro(0.5, 0.45));
        Assert.Throws<ArgumentException>(() => new StoneIRelPerm(Corey(), HonarpourGo(), 0.8, 0.2, 0.2, 0.05, 0.3));
    }

    [Fact]
    public void Welge_FrontForQuadraticCurvesAtUnitViscosityRatio()
    {
        // Krw = Sw², Kro = (1 − Sw)², μo/μw = 1: tangent from Sw = 0 touches at Sw = 1/√2,
        // fw = 0.85355, breakthrough at 0.70711/0.85355 = 0.82843 pore volumes.
        double[] sw = Enumerable.Range(0, 101).Select(i => i / 100.0).ToArray();
        var table = new RelPermTable(sw, sw.Select(s => (1 - s) * (1 - s)).ToArray(), sw.Select(s => s * s).ToArray());
        Assert.Equal((0.0, 0.0), (table.Swi, table.Sor));
        var r = WelgeFront.ByWelge1952(table, 1.0)!;
        Assert.InRange(r.FrontSaturation, 0.700, 0.715);
        Assert.InRange(r.FrontFractionalFlow, 0.848, 0.860);
        Assert.Equal(0.8284, r.BreakthroughPoreVolumes, 2);
        Assert.Equal(8, r.PostBreakthrough.Count);
        Assert.Throws<ArgumentOutOfRangeException>(() => WelgeFront.ByWelge1952(table, 1.0, [0.5]));
    }

    [Fact]
    public void RelPermTable_RejectsShortOrNegativeData()
    {
        Assert.Throws<ArgumentException>(() => new RelPermTable([0.2, 0.8], [1, 0], [0, 1]));
        Assert.Throws<ArgumentException>(() => new RelPermTable([0.2, 0.5, 0.8], [1, -0.1, 0], [0, 0.2, 1]));
        // An empty Kro cell is refused rather than shifting Krw into its column.
        var csv = Path.GetTempFileName();
        File.WriteAllText(csv, "Sw,Kro,Krw,Pc\n0.2,1,0,5\n0.5,,0.2,1\n0.8,0,1,0\n");
        Assert.Throws<FormatException>(() => RelPermTable.LoadCsv(csv));
        File.Delete(csv);
    }
}
