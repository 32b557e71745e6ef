/*
 * Checks the ESP design formulas against hand-computed values, mostly using 2.31 ft of head per
 * psi at unit specific gravity and converting flows between bbl/d and gpm. Each test pairs valid
 * cases with the argument checks that reject zero, inverted or out-of-range input. The shared Q, H
 * and Eff arrays form one pump curve that the curve, affinity, operating-point and VSD tests all
 * use.
 */
using Mimebex.Engineering.AL.ESP;

namespace Mimebex.Tests.EngineeringALESP;

public class EngineeringALESPTests
{
    // Straight head curve 60 → 20 ft/stage and a symmetric efficiency hump peaking at 2000 bbl/d.
    private static readonly double[] Q = [0, 1000, 2000, 3000, 4000];
    private static readonly double[] H = [60, 50, 40, 30, 20];
    private static readonly double[] Eff = [0, 0.45, 0.6, 0.45, 0];

    [Fact]
    public void Head_PressureConversions()
    {
        // 100·2.31/0.85 = 271.765 ft, and the reverse 1000·0.85/2.31 = 367.965 psi; zero specific
        // gravity throws.
        Assert.Equal(271.765, Head.FromPressure(100, 0.85), 3);
        Assert.Equal(367.965, Head.ToPressure(1000, 0.85), 3);
        Assert.Throws<ArgumentException>(() => Head.FromPressure(100, 0));
    }

    [Fact]
    public void TotalDynamicHead_SimpleAndFromInflow()
    {
        // 5000 + 100·2.31 − 500·2.31 + 200.
        Assert.Equal(4276, TotalDynamicHead.Calculate(5000, 100, 500, 200, 1.0), 9);
        // Pwf = 3000 − 1000/2 = 2500; PIP = 2500 − 1000/2.31; TDH = 5000 + 231 − (5775 − 1000) + 200.
        Assert.Equal(656, TotalDynamicHead.CalculateDetailed(5000, 100, 3000, 2, 1000, 1000, 200, 1.0), 9);
        // A zero in the fourth argument, the productivity index in the traced case above, is
        // rejected.
        Assert.Throws<ArgumentException>(() => TotalDynamicHead.CalculateDetailed(5000, 100, 3000, 0, 1000, 0, 0, 1.0));
    }

    [Fact]
    public void Pump_HydraulicHorsepowerAndStages()
    {
        // Q·H·SG/3960 in gpm; 1000 bbl/d = 29.1667 gpm.
        Assert.Equal(36.8266, Pump.HydraulicHorsepower(1000, 5000, 1.0), 4);
        Assert.Equal(36.8266, Pump.HydraulicHorsepowerGpm(1000 * 42.0 / 1440.0, 5000, 1.0), 4);
        // 36.8266/0.6 = 61.3777; an efficiency of 65 is outside 0 to 1 and throws.
        Assert.Equal(61.3777, Pump.BrakeHorsepower(36.8266, 0.6), 4);
        Assert.Throws<ArgumentException>(() => Pump.BrakeHorsepower(36.8266, 65));
        // 5000/24.5 = 204.08 stages, rounded up to 205; StagesExact keeps the fraction.
        Assert.Equal(205, Pump.StagesRequired(5000, 24.5));
        Assert.Equal(204.0816, Pump.StagesExact(5000, 24.5), 4);
        Assert.Throws<ArgumentException>(() => Pump.StagesRequired(-1, 24.5));
        // 500 + 205·24.5·0.9/2.31.
        Assert.Equal(2456.818, Pump.DischargePressure(500, 205, 24.5, 0.9), 3);
        // Water-cut weighted: 0.85·0.4 + 1.07·0.6 = 0.982.
        Assert.Equal(0.982, Pump.CompositeSpecificGravity(0.85, 1.07, 0.6), 12);
        // 141.5/(131.5 + 35) = 0.849850.
        Assert.Equal(0.849850, Pump.ApiToSpecificGravity(35), 6);
    }

    [Fact]
    public void Motor_CurrentCoolingAndLoading()
    {
        // I = P·746 / (√3·V·η·pf).
        Assert.Equal(23.4588, Motor.CurrentDraw(100, 2400, 0.9, 0.85), 4);
        // A zero power factor would put zero in the denominator and is rejected.
        Assert.Throws<ArgumentException>(() => Motor.CurrentDraw(100, 2400, 0.9, 0));
        // 1 ft/s through the annulus of a 4.56 in motor in 6.276 in casing.
        Assert.Equal(1560.55, Motor.MinimumCoolingRate(4.56, 6.276), 2);
        // A motor as wide as the casing leaves no annulus to flow through, so it throws.
        Assert.Throws<ArgumentException>(() => Motor.MinimumCoolingRate(5, 5));
        // 0.95 of rated load falls in the near-full-load band.
        Assert.Equal("Near full load - acceptable", Motor.LoadStatus(0.95));
        // 720 V maps to 690, the nearest standard voltage.
        Assert.Equal(690, Motor.NearestStandardVoltage(720));
        // At half load the efficiency falls from 0.9 to 0.8775, which is 0.9·0.975.
        Assert.Equal(0.8775, Motor.EfficiencyAtLoad(0.9, 0.5), 12);
    }

    [Fact]
    public void Cable_ResistanceDropAndSizing()
    {
        // AWG 4 at 177 °F gives 0.373912 Ω per 1000 ft; AWG 3 at 77 °F is rejected.
        Assert.Equal(0.373912, Cable.Resistance(4, 177), 6);
        Assert.Throws<ArgumentException>(() => Cable.Resistance(3, 77));
        // √3·50·0.374·5 = 161.947 V for 5000 ft.
        Assert.Equal(161.947, Cable.VoltageDrop(50, 5000, 0.374), 3);
        // 3·50²·0.374·5 = 14025 W, returned as 14.025 kW.
        Assert.Equal(14.025, Cable.PowerLoss(50, 5000, 0.374), 9);
        // Limit 100 V at 50 A over 5000 ft allows 0.2309 Ω/kft: AWG 4 (0.308) fails, AWG 2 (0.194) passes.
        Assert.Equal(2, Cable.MinimumSize(50, 5000, 100, 77));
    }

    [Fact]
    public void Gas_FreeGasVoidAndHandling()
    {
        // 500·(800 − 600)·0.005 = 500.
        Assert.Equal(500, Gas.FreeGasRate(500, 800, 600, 0.005), 9);
        // When the third argument exceeds the second, the difference is negative and the rate is 0
        // rather than negative.
        Assert.Equal(0, Gas.FreeGasRate(500, 600, 800, 0.005));
        // 500 ft³/d free gas = 89.05 bbl/d against 500·1.2 + 500 bbl/d of liquid.
        Assert.Equal(0.074890, Gas.VoidFractionFull(500, 500, 800, 600, 1.2, 0.005), 6);
        Assert.Equal(0.74, Gas.TurpinFactor(500, 1000), 12);
        Assert.Equal(1.0, Gas.TurpinFactor(1200, 1000));
        Assert.Equal(0.875, Gas.DunbarFactor(0.05), 12);
        Assert.Equal(0.65, Gas.DunbarFactor(0.2), 12);
        // A negative gas fraction is rejected.
        Assert.Throws<ArgumentException>(() => Gas.DunbarFactor(-0.1));
        Assert.Equal(0.3, Gas.SeparatorEfficiency(1000, 0.5), 12);
    }

    [Fact]
    public void Viscosity_WaterNeedsNoCorrection_AndQuickFactorDecaysWithLog()
    {
        // At 3.9 every correction factor stays 1 and the B parameter stays 0.
        var f = Viscosity.CorrectionFactors(500, 50, 3.9);
        Assert.Equal((1.0, 1.0, 1.0, 0.0), (f.FlowRateCorrection, f.HeadCorrection, f.EfficiencyCorrection, f.BParameter));
        Assert.Throws<ArgumentException>(() => Viscosity.CorrectionFactors(0, 50, 10));
        // At 9 cP and SG 1.0 the factor is 1, with no correction applied.
        Assert.Equal(1.0, Viscosity.QuickFactor(9, 1.0));
        // 50 cP / 0.9 = 55.6 cSt: 1 − 0.05·log10(5.556).
        Assert.Equal(0.962764, Viscosity.QuickFactor(50, 0.9), 6);
        Assert.Equal(0.80, Viscosity.QuickFactor(1000, 1.0), 12);
    }

    [Fact]
    public void Curve_InterpolationBestEfficiencyAndStatus()
    {
        // 1500 lies midway between 1000 and 2000, so the head lies midway between 50 and 40.
        Assert.Equal(45, Curve.InterpolateHead(1500, Q, H), 9);
        // 4500 is past the last point and throws unless extrapolation is on, which continues the
        // last segment to 20 − 5 = 15.
        Assert.Throws<ArgumentOutOfRangeException>(() => Curve.InterpolateHead(4500, Q, H));
        Assert.Equal(15, Curve.InterpolateHead(4500, Q, H, extrapolate: true), 9);
        // The last segment would reach 20 − 50 = −30 at 9000, and the result is 0 instead.
        Assert.Equal(0, Curve.InterpolateHead(9000, Q, H, extrapolate: true));
        // Flow rates that are not in ascending order are rejected.
        Assert.Throws<ArgumentException>(() => Curve.InterpolateHead(1500, [0, 2000, 1000], [1, 2, 3]));
        // The efficiency peaks at 0.6 at 2000 bbl/d.
        Assert.Equal(2000, Curve.BestEfficiencyPoint(Q, Eff), 9);
        Assert.Equal(0.6, Curve.BestEfficiency(Q, Eff), 9);
        // 2100 near the peak is Optimal, 200 far below it is Low, and 5000 past the curve's end is
        // Critical.
        Assert.Equal("Optimal", Curve.RangeStatus(2100, Q, Eff));
        Assert.Equal("Low", Curve.RangeStatus(200, Q, Eff));
        Assert.Equal("Critical", Curve.RangeStatus(5000, Q, Eff));
    }

    [Fact]
    public void Curve_AffinityLaws()
    {
        // 50 Hz on a 60 Hz curve: Q 1000 is read at 1200 (head 48), then scaled by (5/6)².
        Assert.Equal(33.3333, Curve.HeadAtFrequency(1000, 50, 60, Q, H), 4);
        // Inverts the previous case: head 33.333 at 50 Hz maps back to 1000 bbl/d.
        Assert.Equal(1000, Curve.QAtFrequency(33.33333333333, 50, 60, Q, H), 4);
        // Head 70 at the reference frequency exceeds the shutoff head of 60, so no flow matches
        // it.
        Assert.Throws<ArgumentOutOfRangeException>(() => Curve.QAtFrequency(70, 60, 60, Q, H));
        // A frequency of 10 against a 60 Hz reference is outside the accepted speed-ratio range.
        Assert.Throws<ArgumentOutOfRangeException>(() => Curve.SpeedRatio(10, 60));
    }

    [Fact]
    public void SystemAnalysis_FrictionInflowAndDepth()
    {
        // Hazen-Williams, C = 120: 0.002083·L·(100/C)^1.85·q^1.85/d^4.8655 with q = 29.1667 gpm.
        Assert.Equal(49.60, SystemAnalysis.CalculateFrictionHead(1000, 2.441, 5000, 1.0), 2);
        // Zero rate gives zero friction head.
        Assert.Equal(0, SystemAnalysis.CalculateFrictionHead(0, 2.441, 5000, 1.0));
        // Composite Vogel: J 2, Pr 3000, Pb 2000.
        var q = SystemAnalysis.GenerateIprCurve([2500, 1000, -1], 3000, 2, 2000);
        // Above Pb the curve is the straight line J·(Pr − Pwf) = 2·500.
        Assert.Equal(1000, q[0], 9);
        // Below Pb: 2·1000 + (2·2000/1.8)·(1 − 0.2·0.5 − 0.8·0.25) = 2000 + 1555.556.
        Assert.Equal(3555.556, q[1], 3);
        // A negative Pwf gives 0.
        Assert.Equal(0, q[2]);
        // 2000 + 2·2000/1.8 = 4222.222 at Pwf 0.
        Assert.Equal(4222.222, SystemAnalysis.AbsoluteOpenFlow(3000, 2, 2000), 3);
        // With Pr below Pb the whole curve is Vogel: 2·1800/1.8 = 2000.
        Assert.Equal(2000, SystemAnalysis.AbsoluteOpenFlow(1800, 2, 2000), 9);
        // 8000 − (2000 − 200)·2.31 = 3842 ft.
        Assert.Equal(3842, SystemAnalysis.MinimumPumpDepth(8000, 2000, 200, 1.0), 9);
        // Equal second and third arguments leave no pressure margin, so the depth is rejected.
        Assert.Throws<ArgumentException>(() => SystemAnalysis.MinimumPumpDepth(8000, 200, 200, 1.0));
        // 2000 − (8000 − 6000)/2.31 = 1134.199 psi.
        Assert.Equal(1134.199, SystemAnalysis.PumpSuctionPressure(8000, 2000, 6000, 1.0), 3);
    }

    [Fact]
    public void SystemAnalysis_DesignCheck_StagesOrNaturalFlow()
    {
        // Pwf 1500, friction 1 ft: TDH = 5000 + 231 − 3465 + 1 = 1767 ft → 71 stages of 25 ft.
        var d = SystemAnalysis.DesignCheck(1000, 5000, 100, 2000, 2, 1.0, 25, 0.6);
        Assert.Equal(1767, d.TotalDynamicHead, 9);
        Assert.Equal(71, d.StagesRequired);
        Assert.Equal(23.86, d.MotorHorsepowerRequired, 2);
        // With Pr 3000 the TDH is negative: the well flows and needs no stages.
        Assert.Equal(0, SystemAnalysis.DesignCheck(1000, 5000, 100, 3000, 2, 1.0, 25, 0.6).StagesRequired);
    }

    [Fact]
    public void Esp_OperatingPoint_MeetsStraightLineInflow()
    {
        // System: PIP = 2000 − q, TDH = 5000 − 2.31·PIP = 380 + 2.31 q (friction negligible in a
        // 100 in pipe). Pump: 100 stages → 6000 − q. They meet at q = 5620 / 3.31 = 1697.9 bbl/d.
        var input = new EspOperatingPointInput
        {
            CurveFlowRates = Q, CurveHeads = H, CurveEfficiencies = Eff,
            NumberOfStages = 100, Frequency = 60, ReferenceFrequency = 60,
            ReservoirPressure = 2000, ProductivityIndex = 1, ReservoirDepth = 5000, PumpTvd = 5000,
            TubingId = 100, TubingLength = 5000, WellheadPressure = 0, SpecificGravity = 1.0,
        };
        // The result is nullable; it is not null here because the two lines meet.
        var r = Esp.OperatingPoint(input);
        Assert.NotNull(r);
        Assert.Equal(1697.89, r!.FlowRate, 1);
        // 380 + 2.31·1697.89 = 4302.1 ft.
        Assert.Equal(4302.11, r.TotalDynamicHead, 1);
        // 2000 − 1697.89 = 302.1 psi.
        Assert.Equal(302.11, r.PumpIntakePressure, 1);
        // 1697.89/2000, the flow at the efficiency peak, is 84.9 %.
        Assert.Equal(84.89, r.PercentOfBestEfficiencyPoint, 1);
        // A reservoir shallower than the pump setting depth is rejected.
        Assert.Throws<ArgumentException>(() => Esp.OperatingPoint(input with { ReservoirDepth = 4000 }));
    }

    [Fact]
    public void Vsd_RejectsInvertedFrequencyRange()
    {
        var input = new VsdInput
        {
            CurveFlowRates = Q, CurveHeads = H, CurveEfficiencies = Eff,
            SystemFlowRates = [0, 4000], SystemHeads = [380, 9620],
            NumberOfStages = 100, SpecificGravity = 1.0, ReferenceFrequency = 60,
            MinimumFrequency = 60, MaximumFrequency = 50, MotorRatedPower = 500,
        };
        // A minimum frequency of 60 above a maximum of 50 throws before any search is made.
        Assert.Throws<ArgumentException>(() => Vsd.BestFrequency(input));
    }
}
