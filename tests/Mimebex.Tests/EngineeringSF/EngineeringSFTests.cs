using Mimebex.Engineering.Core.Exceptions;
using Mimebex.Engineering.SF.Choke;
using Mimebex.Engineering.SF.Choke.MultiPhase;
using Mimebex.Engineering.SF.Choke.SinglePhase;
using Mimebex.Engineering.SF.Pipeline.SinglePhase;

namespace Mimebex.Tests.EngineeringSF;

// Expected values are worked by hand from the published forms the code cites (Guo, Petroleum
// Production Engineering ch. 5; Menon, Gas Pipeline Hydraulics; Moody/Colebrook and its explicit fits).
public class EngineeringSFTests
{
    [Fact]
    public void FrictionFactor_EachCorrelation_MatchesPublishedDarcyForm()
    {
        // Re = 1e5, e/D = 0.001, Darcy (Moody) factor:
        // Colebrook 1/√f = −2·log(e/3.7 + 2.51/(Re√f)) → 0.022175 (iterated);
        // Haaland 1/√f = −1.8·log((e/3.7)^1.11 + 6.9/Re) → 0.021966;
        // Swamee-Jain 0.25/log²(e/3.7 + 5.74/Re^0.9) → 0.022342;
        // Chen 1/√f = −2·log(e/3.7065 − 5.0452/Re·log(e^1.1098/2.8257 + (7.149/Re)^0.8981)) → 0.022240.
        Assert.Equal(0.022175, LiquidPipeline.FrictionFactor(1e5, 0.001, FrictionCorrelation.ColebrookWhite), 1e-5);
        Assert.Equal(0.021966, LiquidPipeline.FrictionFactor(1e5, 0.001, FrictionCorrelation.Haaland), 1e-5);
        Assert.Equal(0.022342, LiquidPipeline.FrictionFactor(1e5, 0.001, FrictionCorrelation.SwameeJain), 1e-5);
        Assert.Equal(0.022240, LiquidPipeline.FrictionFactor(1e5, 0.001, FrictionCorrelation.Chen), 1e-5);
        Assert.Equal(0.022240, GasPipeline.FrictionFactor(1e5, 0.001), 1e-5);

        // Laminar (Re < 2100): Moody 64/Re = 0.064 on both paths, Fanning 16/Re; Re = 0 means no flow.
        Assert.Equal(0.064, LiquidPipeline.FrictionFactor(1000, 0.001, FrictionCorrelation.Haaland), 12);
        Assert.Equal(0.064, LiquidPipeline.MoodyFrictionFactor(1000, 0.001), 12);
        Assert.Equal(0.0, LiquidPipeline.MoodyFrictionFactor(0, 0.001));
        Assert.Throws<ArgumentOutOfRangeException>(() => LiquidPipeline.MoodyFrictionFactor(-1, 0.001));
    }

    [Fact]
    public void DarcyWeisbach_LiquidLine_TurbulentLaminarAndElevation()
    {
        // 1000 bbl/d, 62.4 lb/ft3, 1 cP, 1000 ft of 4 in, e/D 0.0006: Re = 1.48·q·ρ/(d·μ) = 23,088;
        // Chen f = 0.026415; Δp = f·(L/D)·ρv²/(2gc)/144 with v = 0.7447 ft/s → 0.29596 psi.
        var dp = LiquidPipeline.PressureDrop(1000, 62.4, 1, 1000, 4, 0.0006);
        Assert.Equal(0.29596, dp, 5);
        // The inverse finds the rate back.
        Assert.Equal(1000, LiquidPipeline.FlowRate(dp, 62.4, 1, 1000, 4, 0.0006), 1);
        // 100 cP: Re = 230.9, laminar f = 64/Re = 0.2772 → Δp = 3.11 psi.
        Assert.Equal(3.11, LiquidPipeline.PressureDrop(1000, 62.4, 100, 1000, 4, 0.0006), 2);
        // A 100 ft rise adds ρ·Δz/144 = 43.33 psi: 500 − 0.29596 − 43.333 = 456.37 psia, and back.
        Assert.Equal(456.371, LiquidPipeline.OutletPressure(500, 1000, 62.4, 1, 1000, 4, 0.0006, 100), 3);
        Assert.Equal(500, LiquidPipeline.InletPressure(456.371, 1000, 62.4, 1, 1000, 4, 0.0006, 100), 3);
        Assert.Equal(0, LiquidPipeline.PressureDrop(0, 62.4, 1, 1000, 4));
    }

    [Fact]
    public void GasPipeline_WeymouthPanhandleGeneral_HandValues()
    {
        // P1 1000, P2 800 psia, 12 in, 10 mi, SG 0.6, 60 °F (519.67 °R), Z 0.9, Tb/Pb = 520/14.7.
        // Weymouth q = 433.5·(Tb/Pb)·√((P1²−P2²)/(G·T·L·Z))·D^(8/3) = 131,093.8 mscf/d.
        Assert.Equal(131_093.8, GasPipeline.FlowRateWeymouth(1000, 800, 12, 10, 0.6, 60, 0.9), 1);
        // Panhandle A: 435.87·E·(Tb/Pb)^1.0788·(Δ/(G^0.8539·T·L·Z))^0.5394·D^2.6182, E 0.92 by default.
        Assert.Equal(1, GasPipeline.FlowRatePanhandleA(1000, 800, 12, 10, 0.6, 60, 0.9) / 165_595.8, 4);
        // Panhandle B: 737·E·(Tb/Pb)^1.02·(Δ/(G^0.961·T·L·Z))^0.51·D^2.53, E 0.95 by default.
        Assert.Equal(1, GasPipeline.FlowRatePanhandleB(1000, 800, 12, 10, 0.6, 60, 0.9) / 168_243.8, 4);
        // General: 77.54·(Tb/Pb)·√(Δ/(G·T·L·Z·f))·D^2.5 with Darcy f = 0.01 → 154,972.8 mscf/d.
        Assert.Equal(154_972.8, GasPipeline.FlowRate(1000, 800, 12, 10, 0.6, 60, 0.9, 0.01), 1);
        // Weymouth's f = 0.032/D^(1/3) = 0.013977 for 12 in.
        Assert.Equal(0.013977, GasPipeline.WeymouthFrictionFactor(12), 6);
        // A large, high-pressure, high-Reynolds line is Panhandle B's, not Weymouth's.
        Assert.Equal(GasFlowEquation.PanhandleB, GasPipeline.RecommendEquation(30, 1200, 5e6));
        Assert.Equal(GasFlowEquation.Weymouth, GasPipeline.RecommendEquation(16, 800, 5e6));
    }

    [Fact]
    public void GasPipeline_InversesAndErrorPaths()
    {
        Assert.Equal(800, GasPipeline.OutletPressureWeymouth(131_093.85, 1000, 12, 10, 0.6, 60, 0.9), 2);
        Assert.Equal(1000, GasPipeline.InletPressurePanhandleB(168_243.84, 800, 12, 10, 0.6, 60, 0.9), 2);
        // No flow leaves the inlet pressure.
        Assert.Equal(1000, GasPipeline.OutletPressure(0, 1000, 12, 10, 0.6, 60, 0.9, 0.01));
        // More flow than the inlet pressure can push.
        Assert.Throws<PhysicsConstraintException>(() => GasPipeline.OutletPressureWeymouth(1e6, 1000, 12, 10, 0.6, 60, 0.9));
        // Outlet at or above inlet is no forward flow; efficiency above 1 is refused.
        Assert.Throws<ArgumentException>(() => GasPipeline.FlowRateWeymouth(800, 1000, 12, 10, 0.6, 60, 0.9));
        Assert.Throws<ArgumentOutOfRangeException>(() => GasPipeline.FlowRateWeymouth(1000, 800, 12, 10, 0.6, 60, 0.9, 1.2));
    }

    [Fact]
    public void GasChoke_SonicAndSubsonic_PickedByCriticalRatio()
    {
        // k 1.3: (2/2.3)^(1.3/0.3) = 0.545728.
        Assert.Equal(0.545728, GasChoke.CriticalPressureRatio(1.3), 6);
        Assert.Equal(0.545728, ChokeFlowRegimeHelper.CriticalPressureRatioGas(1.3), 6);
        // 1000 psia, 0.5 in, SG 0.65, 100 °F, Cd 0.85. Pdn 500 (ratio 0.5 ≤ 0.5457) is sonic:
        // q = 879·Cd·A·P1·√(k/(SG·T)·(2/(k+1))^((k+1)/(k−1))) = 5132.30 mscf/d.
        Assert.Equal(5132.30, GasChoke.Rate(1000, 500, 0.5, 0.65, 100, 0.85, 1.3), 2);
        Assert.Equal(5132.30, GasChoke.Rate(1000, 100, 0.5, 0.65, 100, 0.85, 1.3), 2);
        // Pdn 800 is subsonic: 1248·Cd·A·P1·√(k/((k−1)·SG·T)·(r^(2/k) − r^((k+1)/k))) = 4289.63.
        Assert.Equal(4289.63, GasChoke.Rate(1000, 800, 0.5, 0.65, 100, 0.85, 1.3), 2);
        Assert.True(GasChoke.IsCriticalFlow(1000, 500, 1.3));
        Assert.False(GasChoke.IsCriticalFlow(1000, 800, 1.3));
        Assert.Equal(ChokeFlowRegime.Subcritical, ChokeFlowRegimeHelper.Determine(1000, 600));

        // Inverses: the subsonic pressure is found by bisection, the sonic size in closed form.
        Assert.Equal(1000, GasChoke.UpstreamPressure(4289.63, 800, 0.5, 0.65, 100, 0.85, 1.3), 1);
        Assert.Equal(0.5, GasChoke.SonicChokeDiameter(5132.30, 1000, 0.65, 100, 0.85, 1.3), 5);

        // Downstream at upstream, Cd outside 0.3–2, k at 1 are refused.
        Assert.Throws<ArgumentOutOfRangeException>(() => GasChoke.Rate(1000, 1000, 0.5, 0.65, 100, 0.85, 1.3));
        Assert.Throws<ArgumentOutOfRangeException>(() => GasChoke.Rate(1000, 500, 0.5, 0.65, 100, 0.2, 1.3));
        Assert.Throws<ArgumentOutOfRangeException>(() => GasChoke.CriticalPressureRatio(1.0));
    }

    [Fact]
    public void LiquidChoke_Bernoulli_AndReynoldsCd()
    {
        // q = 8074·Cd·d²·√(Δp/ρ) = 8074·0.62·0.25·√(100/62.4) = 1584.27 bbl/d, and the inverses.
        Assert.Equal(1584.27, LiquidChoke.Rate(0.5, 100, 62.4), 2);
        Assert.Equal(100, LiquidChoke.PressureDrop(0.5, 1584.266, 62.4), 3);
        Assert.Equal(0.5, LiquidChoke.ChokeDiameter(1584.266, 100, 62.4), 5);
        // Guo: Cd = β + 0.3167/β^0.6 + 0.025·(log Re − 4); β 0.5, Re 1e6 → 0.5 + 0.48003 + 0.05 = 1.0300.
        Assert.Equal(1.0300, LiquidChoke.DischargeCoefficient(1, 2, 1e6), 4);
        Assert.Throws<ArgumentOutOfRangeException>(() => LiquidChoke.DischargeCoefficient(2, 2, 1e6));
    }

    [Fact]
    public void GilbertFamily_CriticalPowerLaw_AndInverses()
    {
        // Gilbert q = P·S^1.89/(435·(R/1000)^0.546), S in 64ths: 500·32^1.89/435 = 803.92 bbl/d.
        Assert.Equal(803.92, GilbertChoke.Rate(500, 0.5, 1000), 2);
        // GLR 2000 divides by 2^0.546: 550.62.
        Assert.Equal(550.62, GilbertChoke.Rate(500, 0.5, 2000), 2);
        // Ros q = P·S²/(17.4·√R) = 500·1024/(17.4·31.623) = 930.51.
        Assert.Equal(930.51, RosChoke.Rate(500, 0.5, 1000), 2);
        Assert.Equal(500, GilbertChoke.Pressure(803.9225, 0.5, 1000), 3);
        Assert.Equal(0.5, GilbertChoke.Size(500, 803.9225, 1000), 6);
        // 0.51 in rounds up to 33/64.
        Assert.Equal(33, GilbertChoke.SizeIn64ths(500, GilbertChoke.Rate(500, 0.51, 1000), 1000));
        Assert.Throws<ArgumentOutOfRangeException>(() => GilbertChoke.Rate(500, 0.5, 0));
    }

    [Fact]
    public void Sachdeva_ClampsAtCriticalRatio_AndGasLimit()
    {
        // With quality → 1 and n = k the Sachdeva critical ratio reduces to the gas one,
        // (k/(k−1) / (k/(k−1) + k/2))^(k/(k−1)) = (2/(k+1))^(k/(k−1)) = 0.528282 for k 1.4.
        Assert.Equal(0.528282, SachdevaChoke.SolveCriticalPressureRatio(1 - 1e-12, 1 / 62.4, 0.2, 1.4, 1.4), 5);

        var choke = new SachdevaChoke();
        Assert.True(choke.IsCriticalFlow(1000, 200, 1000, 35, 0.75, 100));
        Assert.False(choke.IsCriticalFlow(1000, 900, 1000, 35, 0.75, 100));
        // Below the critical ratio the rate no longer rises as downstream pressure falls.
        var choked = SachdevaChoke.Rate(1000, 200, 0.5, 1000);
        Assert.Equal(choked, SachdevaChoke.Rate(1000, 100, 0.5, 1000), 9);
        Assert.True(SachdevaChoke.Rate(1000, 900, 0.5, 1000) < choked);
        // The inverses find the choke and the wellhead pressure back.
        Assert.Equal(0.5, choke.ChokeDiameter(1000, 900, SachdevaChoke.Rate(1000, 900, 0.5, 1000), 1000, 35, 0.75, 0, 100), 6);
        Assert.Equal(1000, choke.WellheadPressure(SachdevaChoke.Rate(1000, 900, 0.5, 1000), 900, 0.5, 1000, 35, 0.75, 0, 100), 4);
        Assert.Throws<ArgumentOutOfRangeException>(() => SachdevaChoke.Rate(1000, 200, 0.5, 1000, waterCut: 1.5));
    }

    [Fact]
    public void AshfordPierce_LiquidLimit_IsBernoulli_AndGasLimitRatio()
    {
        // R1 = 0: q = 8074·Cd·d²·√(P1/ρ)·√(1 − y) = 8074·0.25·√(1000/62.4)·√0.1 = 2555.27 bbl/d.
        Assert.Equal(2555.27, AshfordPierceChoke.LiquidRateFromInSitu(1000, 0.9, 0.5, 0, 1.3, 62.4), 2);
        // High in-situ GLR chokes at the gas ratio (2/2.3)^(1.3/0.3).
        Assert.Equal(0.545728, AshfordPierceChoke.CriticalPressureRatioFromInSitu(60, 1.3), 6);
        // The rate is frozen below the critical ratio.
        Assert.Equal(AshfordPierceChoke.Rate(1000, 100, 0.5, 500), AshfordPierceChoke.Rate(1000, 50, 0.5, 500), 9);
        Assert.Throws<ArgumentOutOfRangeException>(() => AshfordPierceChoke.LiquidRateFromInSitu(1000, 1.0, 0.5, 1, 1.3, 62.4));
        // A GLR below the gas still in solution at 3000 psi leaves no free gas: GLR 1 and 5 flow alike.
        Assert.Equal(AshfordPierceChoke.Rate(3000, 2700, 0.5, 1), AshfordPierceChoke.Rate(3000, 2700, 0.5, 5), 9);
    }
}
