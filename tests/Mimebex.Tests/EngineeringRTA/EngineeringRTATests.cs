using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.PTA.Gas;
using Mimebex.Engineering.RTA;

namespace Mimebex.Tests.EngineeringRTA;

public class EngineeringRTATests
{
    private static OilDailySeries Oil(double pi, double[] t, double[] q, double[] pwf)
        => OilDailySeries.Create(Pressure.FromPsi(pi),
            t.Select((x, i) => new OilDailySample(x, FlowRate.FromBblPerD(q[i]), Pressure.FromPsi(pwf[i]))).ToArray());

    [Fact]
    public void MaterialBalanceAndSuperpositionTimes()
    {
        // Np = 10·1 + 4·2 = 18 stb at 4 stb/d → 4.5 d
        var mb = MaterialBalanceTime.Oil(Oil(5000, [1, 3], [10, 4], [4000, 4000]));
        Assert.Equal([1, 4.5], mb);
        // Weights 10/5 and −5/5 on elapsed 2 and 1 d: radial e^(2 ln 2), linear (2√2 − 1)²
        var series = Oil(5000, [1, 2], [10, 5], [4000, 4000]);
        Assert.Equal(4, RadialSuperpositionTime.Oil(series)[1], 10);
        Assert.Equal(Math.Pow(2 * Math.Sqrt(2) - 1, 2), LinearSuperpositionTime.Oil(series)[1], 10);
        Assert.Throws<ArgumentException>(() => Oil(5000, [1, 1], [10, 5], [4000, 4000]));
    }

    [Fact]
    public void OilFlowingMaterialBalance_ContactedOilFromSlope()
    {
        // Δp/q = t/(N·ct) + 1 with N·ct = 10 → slope 0.1, N = 1/(0.1·1e-5) = 1e6 STB
        double[] t = [10, 20, 30, 40];
        var series = Oil(5000, t, [100, 100, 100, 100], t.Select(x => 5000 - 100 * (0.1 * x + 1)).ToArray());
        var fit = FlowingMaterialBalance.Oil(series, Compressibility.From1PerPsi(1e-5));
        Assert.Equal(0.1, fit.Slope, 10);
        Assert.Equal(1, fit.Intercept, 10);
        Assert.Equal(1e6, fit.ContactedOoipStb, 3);
        // A pressure above initial gives no drawdown to normalize by
        Assert.Throws<ArgumentException>(() => FlowingMaterialBalance.Oil(Oil(5000, [1, 2], [100, 100], [5000, 4900]), Compressibility.From1PerPsi(1e-5)));
    }

    [Fact]
    public void GasPzFlowingMaterialBalance_ContactedGasFromSlope()
    {
        // p/Z drop per rate = (pi/Zi)/G·tmb + 0.1, pi/Zi = 4500/0.9 = 5000, G = 1e6 Mscf
        double[] t = [10, 20, 30, 40];
        var samples = t.Select(x => new GasPzDailySample(x, FlowRate.FromMscfPerD(1000),
            Pressure.FromPsi(5000 - 1000 * (0.005 * x + 0.1)), GasCompressibilityFactor.From(1))).ToArray();
        var fit = FlowingMaterialBalance.GasPz(GasPzDailySeries.Create(Pressure.FromPsi(4500), GasCompressibilityFactor.From(0.9), samples));
        Assert.Equal(1e6, fit.ContactedOgipMscf, 3);
    }

    [Fact]
    public void GasPseudoTime_GasCompressibilityEntersTotal()
    {
        // Ideal gas (z = 1, μ = 0.02 cp), Sw = 0 and no rock or water: ct = cg = 1/p.
        // BDF: Δm/q = 2pi/(G·μ·Zi·cti)·ta + b, with ta = (1/pi)·Σ Δt·p̄ and p̄ = pi(1 − Gp/G).
        const double pi = 5000, g = 1e6, q = 1000, slope = 2 * pi * pi / (g * 0.02);
        var surface = GasPvtSurface.FromEvaluator(p => new GasPvtPoint(p, 0.02, 1));
        var samples = new List<GasPvtDailySample>();
        double ta = 0;
        for (int i = 1; i <= 8; i++)
        {
            double t = 50 * i;
            ta += 50 * (1 - q * t / g);
            double dm = q * (slope * ta + 5000);
            samples.Add(new GasPvtDailySample(t, FlowRate.FromMscfPerD(q), Pressure.FromPsi(Math.Sqrt(pi * pi - 0.02 * dm))));
        }
        var options = GasPseudoTimeOptions.FromPvt(Compressibility.From1PerPsi(0), Compressibility.From1PerPsi(0), 0);
        var fit = FlowingMaterialBalance.GasPseudoTime(GasPvtDailySeries.Create(Pressure.FromPsi(pi), samples), surface, options);
        Assert.Equal(1, fit.ContactedOgipMscf / g, 2);
    }

    [Fact]
    public void LinearFlow_SpecializedPlotAndGeometry()
    {
        // Constant rate: tLS = t. Published oil linear flow pD = √(π·tDxf), tDxf = 0.006328·k·t/(φμct·xf²) (days)
        // ⇒ Δp/q = 141.2·√(0.006328π)·B/(h·xf√k)·√(μ/(φct))·√t
        double[] t = [1, 4, 9, 16];
        double m = 0.5;
        var series = Oil(5000, t, [100, 100, 100, 100], t.Select(x => 5000 - 100 * m * Math.Sqrt(x)).ToArray());
        var fit = LinearFlow.Oil(series, Length.FromFeet(100), VolumeFactor.FromBblPerStb(1.2), Viscosity.FromCP(1),
            Porosity.FromFraction(0.1), Compressibility.From1PerPsi(1e-5));
        Assert.Equal(m, fit.Slope, 10);
        Assert.Equal(141.2 * Math.Sqrt(0.006328 * Math.PI) * 1.2 / (m * 100) * Math.Sqrt(1 / 1e-6), fit.FractureHalfLengthSqrtPermeability, 6);
        // ye = 2√(0.006328·k·t/(φμct)) = 2·√(0.006328/5e-7) ≈ 225 ft
        var ye = LinearFlow.DistanceOfInvestigation(100, 0.01, Porosity.FromFraction(0.1), Viscosity.FromCP(0.5), Compressibility.From1PerPsi(1e-5));
        Assert.Equal(2 * Math.Sqrt(12656), ye.Feet, 9);
        Assert.Equal(4.0 * 200 * 225 * 100 * 0.1 * 0.7,
            LinearFlow.StimulatedReservoirVolume(Length.FromFeet(200), Length.FromFeet(225), Length.FromFeet(100), Porosity.FromFraction(0.1), 0.3), 6);
    }

    [Fact]
    public void ArpsStems()
    {
        Assert.Equal(0.25, HarmonicStem.DimensionlessRate(3), 12);
        // b = 0.5, tDd = 2: (1 + 1)^(−2) and [(2)^(−1) − 1]/(−0.5)
        Assert.Equal(0.25, HyperbolicStem.DimensionlessRate(2, 0.5), 12);
        Assert.Equal(1, HyperbolicStem.DimensionlessCumulative(2, 0.5), 12);
        // Small tDd (series branch): cumulative = ∫(1 + bτ)^(−1/b)dτ → tDd·(1 − tDd/2)
        Assert.Equal(1 - 0.5e-7, HyperbolicStem.DimensionlessCumulative(1e-7, 0.5) / 1e-7, 8);
        Assert.Throws<ArgumentOutOfRangeException>(() => HyperbolicStem.DimensionlessRate(1, 1));
    }

    [Fact]
    public void ConstantPressureRate_ClosedCircleExponentialDecline()
    {
        // Fetkovich: qD = exp(−2tD/(reD²(ln reD − ¾)))/(ln reD − ¾) once the boundary dominates
        double lnTerm = Math.Log(1000) - 0.75;
        double expected = Math.Exp(-2 * 2e6 / (1e6 * lnTerm)) / lnTerm;
        Assert.InRange(RatePressureEquivalence.ClosedCircle(2e6, 0, 0, 1000) / expected, 0.99, 1.01);
        // Laplace rule q̄D·p̄wD = 1/s²
        Assert.Equal(2, RatePressureEquivalence.DimensionlessRateLaplace(_ => 2, 0.5), 12);
        Assert.Throws<ArgumentOutOfRangeException>(() => RatePressureEquivalence.DimensionlessRateLaplace(_ => 0, 0.5));
    }

    [Fact]
    public void PressureIntegral_RunningAverageAndDerivative()
    {
        // Constant rate: tmb = t. Δp/q = 1, 3 at t = 1, 3 → averages 1 and (1 + 2·2)/3 = 5/3
        var series = Oil(5000, [1, 3], [100, 100], [4900, 4700]);
        var integral = NormalizedPressureIntegral.Oil(series);
        Assert.Equal(1, integral[0], 12);
        Assert.Equal(5.0 / 3, integral[1], 12);
        Assert.All(NormalizedPressureIntegral.OilDerivative(series), d => Assert.Equal((5.0 / 3 - 1) / Math.Log(3), d, 12));
    }
}
