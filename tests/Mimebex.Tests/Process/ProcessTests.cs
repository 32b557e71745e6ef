/*
 * Exercises the process library on one three-component Peng–Robinson feed: building streams from
 * molar flows, masses and pressure–enthalpy states, the energy and material balances of each unit
 * operation, the shortcut distillation correlations and a flowsheet with a recycle loop. Each test
 * builds its streams through the Feed helper, and only the fluid package is static and shared.
 * Unit operations run either directly on a stream or through UnitInputs and a UnitContext, and
 * results are read back by port name. The flowsheet test goes through FlowsheetBuilder, Build and
 * FlowsheetRunner.Solve, which must pick one tear stream and converge.
 */
using Mimebex.Engineering.Process;
using Mimebex.Engineering.Process.Flowsheet;
using Mimebex.Engineering.Process.UnitOps;
using Mimebex.Engineering.Thermodynamics.Flash;

namespace Mimebex.Tests.Process;

/// <summary>
/// Streams, unit operations and the flowsheet solve that the pipeline parts (SF, VFP) build on.
/// Feed: 5 / 3 / 2 mol/s methane / propane / n-pentane at 300 K and 30 bar, Peng–Robinson (two-phase).
/// </summary>
public class ProcessTests
{
    /// <summary>
    /// Component order methane, propane, n-pentane fixes the index of every molar-flow array in
    /// these tests.
    /// </summary>
    private static readonly CubicFluidPackage Package = CubicFluidPackage.PengRobinson(["methane", "propane", "n-pentane"]);

    /// <summary>
    /// Total flow is always 10 mol/s; only temperature and pressure vary, for the mixer inlets and
    /// the 400 K, 5 bar mass-flow check.
    /// </summary>
    private static MaterialStream Feed(double kelvin = 300, double bar = 30) =>
        MaterialStream.FromTP(Package, Quantity.Kelvin(kelvin), Quantity.Bar(bar),
            [Quantity.MolePerSecond(5), Quantity.MolePerSecond(3), Quantity.MolePerSecond(2)]);

    [Fact]
    public void MassFlowIsMolarFlowTimesFeedMolecularWeight()
    {
        // 5·0.01604 + 3·0.0441 + 2·0.07215 = 0.3568 kg/s, whatever the phase split.
        Assert.Equal(0.3568, Feed().MassFlow, 10);
        // Same flows at 400 K and 5 bar give the same mass flow, because it depends only on molar
        // flows and not on the flash.
        Assert.Equal(0.3568, Feed(400, 5).MassFlow, 10);
    }

    [Fact]
    public void MassFlowsConvertThroughComponentWeights()
    {
        // 1 kg/s of methane at 0.01604 kg/mol is 62.344 mol/s.
        var stream = MaterialStream.FromMass(Package, Quantity.Kelvin(300), Quantity.Bar(10),
            [Quantity.KilogramPerSecond(1), Quantity.KilogramPerSecond(0), Quantity.KilogramPerSecond(0)]);
        // Zero mass of propane and pentane adds no moles, so the total molar flow is methane's
        // alone.
        Assert.Equal(1 / 0.01604, stream.TotalMolarFlow, 6);
    }

    [Fact]
    public void OilfieldStandardIsSixtyFahrenheitAndOneAtmosphere()
    {
        // (60 + 459.67) / 1.8 = 288.706 K; 14.696 psi × 6894.757 = 101325.4 Pa.
        Assert.Equal(288.7056, StandardConditions.Oilfield.Temperature, 3);
        // Precision 0 compares to the nearest whole pascal.
        Assert.Equal(101325.4, StandardConditions.Oilfield.Pressure, 0);
    }

    [Fact]
    public void PressureEnthalpyStateReturnsTheTemperatureItCameFrom()
    {
        var feed = Feed();
        // Rebuilds the feed from its own pressure and molar enthalpy, so the PH flash must invert
        // the TP flash that made it.
        var again = MaterialStream.FromPH(Package, Quantity.Pascal(feed.Pressure), Quantity.JoulePerMole(feed.Enthalpy),
            feed.MolarFlows.Select(Quantity.MolePerSecond).ToArray());
        Assert.Equal(300, again.Temperature, 4);
        // A matching vapour fraction to six places shows the phase split is recovered as well as
        // the temperature.
        Assert.Equal(feed.Equilibrium.V, again.Equilibrium.V, 6);
        // The feed is two-phase, so a positive gas–liquid interfacial tension is expected.
        Assert.True(feed.InterfacialTension > 0);
    }

    [Fact]
    public void ValveIsIsenthalpicAndRefusesAPressureRise()
    {
        var feed = Feed();
        // 5 bar is the 5e5 Pa checked on the outlet.
        var outlet = new Valve("v", ValveSpec.AtOutletPressure(Quantity.Bar(5))).Run(feed).Outlet(Valve.OutletPort);
        Assert.Equal(5e5, outlet.Pressure, 6);
        Assert.Equal(feed.Enthalpy, outlet.Enthalpy, 6);
        // Joule–Thomson expansion of a hydrocarbon mixture cools it.
        Assert.True(outlet.Temperature < feed.Temperature);

        // 40 bar is above the 30 bar inlet, so Run throws instead of returning an outlet.
        Assert.Throws<UnitOperationException>(() => new Valve("v", ValveSpec.AtOutletPressure(Quantity.Bar(40))).Run(feed));
    }

    [Fact]
    public void HeaterAddsDutyOverMolarFlow()
    {
        var feed = Feed();
        var report = new Heater("h", HeaterSpec.AtDuty(Quantity.Watt(10000))).Run(feed);
        // 10 000 W over 10 mol/s is +1000 J/mol at the inlet pressure.
        Assert.Equal(feed.Enthalpy + 1000, report.Outlet(Heater.OutletPort).Enthalpy, 6);
        // At a fixed duty the heater keeps the inlet pressure.
        Assert.Equal(feed.Pressure, report.Outlet(Heater.OutletPort).Pressure, 6);
        Assert.True(report.OutletTemperature > feed.Temperature);
    }

    [Fact]
    public void SeparatorSendsEachPhaseToItsPortAndConservesComponents()
    {
        var feed = Feed();
        // A zero pressure drop keeps the separator at the feed state, so its split matches the
        // feed's own flash.
        var result = new Separator("s", SeparatorSpec.AtPressureDrop(Quantity.Bar(0), SeparatorPhases.TwoPhase)).Run(feed);
        var gas = result.Outlet(Separator.GasPort);
        var liquid = result.Outlet(Separator.LiquidPort);
        // Gas flow is the feed vapour fraction times the 10 mol/s total.
        Assert.Equal(feed.Equilibrium.V * 10, gas.TotalMolarFlow, 6);
        Assert.Equal(1.0, gas.Equilibrium.V, 9);
        Assert.Equal(0.0, liquid.Equilibrium.V, 9);
        // Each component's gas and liquid flows add back to its feed flow.
        for (int i = 0; i < 3; i++)
            Assert.Equal(feed.MolarFlows[i], gas.MolarFlows[i] + liquid.MolarFlows[i], 8);
    }

    [Fact]
    public void SplitterDividesFlowAtOneState()
    {
        var feed = Feed();
        var result = new Splitter("sp", new SplitterSpec([0.25, 0.75])).Run(feed);
        // Fractions 0.25 and 0.75 of 10 mol/s give 2.5 and 7.5 mol/s.
        Assert.Equal(2.5, result.Outlet(Splitter.OutletName(0)).TotalMolarFlow, 9);
        Assert.Equal(7.5, result.Outlet(Splitter.OutletName(1)).TotalMolarFlow, 9);
        Assert.Equal(feed.Enthalpy, result.Outlet(Splitter.OutletName(1)).Enthalpy, 6);
        // Fractions that sum to 0.75 instead of 1 are refused when the spec is built.
        Assert.ThrowsAny<ArgumentException>(() => new SplitterSpec([0.25, 0.5]));
    }

    [Fact]
    public void MixerConservesEnthalpyAtTheLowestInletPressure()
    {
        var hot = Feed(350, 30);
        var cold = Feed(280, 20);
        // Both streams go as one list to the mixer's single inlet port.
        var inputs = new UnitInputs([new PortFeed<MaterialStream>(Mixer.InletPort, [hot, cold])], []);
        var outlet = new Mixer("m", MixerSpec.AtMinimumInletPressure()).Run(inputs, new UnitContext()).Outlet(Mixer.OutletPort);
        // Inlets at 30 and 20 bar give an outlet at the lower 20 bar, which is 20e5 Pa.
        Assert.Equal(20e5, outlet.Pressure, 6);
        Assert.Equal(20, outlet.TotalMolarFlow, 9);
        // Both inlets carry 10 mol/s, so the outlet molar enthalpy is the plain average of the
        // two.
        Assert.Equal((hot.Enthalpy + cold.Enthalpy) / 2, outlet.Enthalpy, 6);
    }

    [Fact]
    public void PumpPowerIsVolumetricFlowTimesRiseOverEfficiency()
    {
        // The liquid from a zero-drop flash at 30 bar feeds the pump, so the rise to 60 bar is 30
        // bar.
        var liquid = new Separator("s", SeparatorSpec.AtPressureDrop(Quantity.Bar(0), SeparatorPhases.TwoPhase))
            .Run(Feed()).Outlet(Separator.LiquidPort);
        var report = new Pump("p", MachineSpec.AtOutletPressure(Quantity.Bar(60), 0.75)).Run(liquid);
        // Incompressible: W = n·v·ΔP/η with ΔP = 30 bar; the rigorous power is the enthalpy rise.
        Assert.Equal(liquid.TotalMolarFlow * liquid.Equilibrium.MolarVolume * 3e6 / 0.75, report.IncompressiblePower, 6);
        // The rigorous power is flow times the molar enthalpy rise, matched to four places.
        Assert.Equal(liquid.TotalMolarFlow * (report.Outlet(Pump.OutletPort).Enthalpy - liquid.Enthalpy), report.Power, 4);
    }

    [Fact]
    public void CompressorTakesIsentropicWorkOverEfficiency()
    {
        var gas = new Separator("s", SeparatorSpec.AtPressureDrop(Quantity.Bar(0), SeparatorPhases.TwoPhase))
            .Run(Feed()).Outlet(Separator.GasPort);
        var report = new Compressor("c", MachineSpec.AtOutletPressure(Quantity.Bar(60), 0.75)).Run(gas);
        var outlet = report.Outlet(Compressor.OutletPort);
        // Isentropic outlet: the PS flash at 60 bar and the inlet entropy.
        var isentropic = Package.Flash(new FlashSpec.PS(60e5, gas.Equilibrium.Entropy), gas.MoleFractions.ToArray());
        double actual = outlet.Enthalpy - gas.Enthalpy;
        // The isentropic enthalpy rise over the actual rise recovers the 0.75 efficiency.
        Assert.Equal(0.75, (isentropic.Enthalpy - gas.Enthalpy) / actual, 4);
        Assert.Equal(gas.TotalMolarFlow * actual, report.Power, 4);
        // Losses leave the real outlet hotter than the isentropic one.
        Assert.True(report.OutletTemperature > report.IsentropicOutletTemperature);
    }

    [Fact]
    public void ShortcutColumnCorrelations()
    {
        // Fenske: ln(99·99) / ln 2 = 13.26 stages.
        Assert.Equal(13.2586, ShortcutDistillation.MinimumStages(2, 0.99, 0.99), 3);
        // Molokanov: R = 2, Rmin = 1 → X = 1/3, Y = 0.3568, N = (10 + Y)/(1 − Y) = 16.10.
        Assert.Equal(16.10, ShortcutDistillation.Stages(10, 1, 2), 2);
        // Kirkbride: [(0.4/0.6)·(0.02/0.01)²·(2)]^0.206 = 5.333^0.206 = 1.412.
        Assert.Equal(1.412, ShortcutDistillation.KirkbrideRatio(0.6, 0.4, 0.02, 0.01, 2, 1), 3);
        // A reflux ratio equal to Rmin is outside the correlation's range and throws.
        Assert.Throws<ArgumentOutOfRangeException>(() => ShortcutDistillation.Stages(10, 1, 1));
    }

    [Theory]
    [InlineData(1)]
    [InlineData(4)]
    public void RecycleConvergesAndClosesTheComponentBalance(int parallelism)
    {
        // Feed → mix → cool → separate; half the liquid goes back to the mixer. h1 and h2 share a
        // level, so parallelism 4 runs them together.
        var flowsheet = new FlowsheetBuilder()
            .Add(new Mixer("mix", MixerSpec.AtMinimumInletPressure()))
            .Add(new Heater("cool", HeaterSpec.AtOutletTemperature(Quantity.Kelvin(280))))
            .Add(new Separator("sep", SeparatorSpec.AtPressureDrop(Quantity.Bar(0), SeparatorPhases.TwoPhase)))
            .Add(new Splitter("split", new SplitterSpec([0.5, 0.5])))
            .Add(new Heater("h1", HeaterSpec.AtDuty(Quantity.Watt(1000))))
            .Add(new Heater("h2", HeaterSpec.AtDuty(Quantity.Watt(2000))))
            .Feed("mix", "in", Feed())
            .Connect("mix", "out", "cool", "in")
            .Connect("cool", "out", "sep", "feed")
            .Connect("sep", "liquid", "split", "in")
            .Connect("split", "out1", "mix", "in")
            .Connect("split", "out2", "h1", "in")
            .Connect("sep", "gas", "h2", "in")
            .Product("h1", "out").Product("h2", "out").Product("cool", "duty").Product("h1", "duty").Product("h2", "duty")
            .Build();

        // Parallelism 1 and 4 must both converge and close the same balance.
        var result = FlowsheetRunner.Solve(flowsheet, new SolveOptions { Parallelism = parallelism });

        Assert.Equal(SolveStatus.Converged, result.Status);
        // Splitter back to mixer is the only loop, so exactly one tear stream is chosen.
        Assert.Single(result.Tears);
        var liquid = result.Product("h1", "out");
        var gas = result.Product("h2", "out");
        // Feed flows from the Feed helper; once the recycle converges, the two products must carry
        // all of them.
        double[] feed = [5, 3, 2];
        for (int i = 0; i < 3; i++)
            Assert.Equal(feed[i], liquid.MolarFlows[i] + gas.MolarFlows[i], 5);
    }

    [Fact]
    public void UnconnectedRequiredOutletIsRefused()
    {
        var builder = new FlowsheetBuilder()
            .Add(new Heater("h", HeaterSpec.AtDuty(Quantity.Watt(1000))))
            .Feed("h", "in", Feed())
            .Product("h", "out");
        // The recycle test declares each heater's duty as a product. Here only h's out is
        // declared, so a required outlet is left neither connected nor a product, and Build
        // throws.
        Assert.Throws<FlowsheetException>(() => builder.Build());
    }
}
