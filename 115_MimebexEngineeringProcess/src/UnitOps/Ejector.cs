/*
 * Models an ejector with two inlets. The motive stream expands through a nozzle down to the spec's
 * mixing pressure, and the suction stream is drawn in at that same pressure. The two jets then mix
 * by momentum, and a diffuser turns part of the mixed kinetic energy back into pressure. Run
 * validates the inlets, gets the jet velocities once from Accelerate, and lets Compute mix the
 * jets and find the outlet pressure through DiffuserPressure. EntrainmentFor runs the same
 * Accelerate and Compute path backwards, searching for the suction-to-motive mass ratio that gives
 * a wanted discharge, so a design and the unit it specifies report the same entrainment.
 */
namespace Mimebex.Engineering.Process.UnitOps;

using Mimebex.Engineering.Thermodynamics.Flash;

public sealed class Ejector : IUnitOperation
{
    public const string MotivePort = "motive";
    public const string SuctionPort = "suction";
    public const string OutletPort = "out";

    public Ejector(string name, EjectorSpec spec)
    {
        Name = SpecRules.UnitName(name);
        ArgumentNullException.ThrowIfNull(spec);
        Spec = spec;
        // Each port takes exactly one stream, which is why RunCore can read element [0] of each
        // feed list.
        Inlets = [new Port(MotivePort, PortKind.Material, PortCount.Exactly(1)),
            new Port(SuctionPort, PortKind.Material, PortCount.Exactly(1))];
        Outlets = [new Port(OutletPort, PortKind.Material, PortCount.Exactly(1))];
    }

    public string Name { get; }
    public IReadOnlyList<Port> Inlets { get; }
    public IReadOnlyList<Port> Outlets { get; }
    public EjectorSpec Spec { get; }

    UnitResult IUnitOperation.Run(UnitInputs inlets, UnitContext context) => Run(inlets, context);
    /// <summary>
    /// RunCore runs inside UnitFailures.Call, which is given this unit's name and its outlet port.
    /// </summary>
    public EjectorReport Run(UnitInputs inlets, UnitContext context) => UnitFailures.Call(Name, OutletPort, () => RunCore(inlets, context));

    /// <summary>Entrainment the nozzles can hold this discharge to. It is monotonic, so it is bracketed and
    /// bisected. Three cases it reports instead of failing on: the discharge is at or above what the motive
    /// delivers alone, it is at or below the suction pressure, and no ratio brackets it.</summary>
    public static EjectorDesign EntrainmentFor(MaterialStream motive, MaterialStream suction,
        double dischargePressure, EjectorSpec spec, UnitContext? context = null)
    {
        ArgumentNullException.ThrowIfNull(motive, MotivePort);
        ArgumentNullException.ThrowIfNull(suction, SuctionPort);
        ArgumentNullException.ThrowIfNull(spec);
        // The packages are compared by reference identity, not by their contents.
        if (!ReferenceEquals(motive.Package, suction.Package))
            throw new ArgumentException("Motive and suction must share one fluid package.", SuctionPort);
        if (dischargePressure <= 0 || !double.IsFinite(dischargePressure))
            throw new ArgumentOutOfRangeException(nameof(dischargePressure), dischargePressure,
                "Discharge pressure must be positive, [Pa].");

        // This throwaway unit supplies the spec and a name for any failure Design raises. With no
        // context given, a fresh UnitContext is used.
        var ejector = new Ejector("ejector design", spec);
        return UnitFailures.Call(ejector.Name, OutletPort, () =>
            ejector.Design(motive, suction, dischargePressure, context ?? new UnitContext()));
    }

    /// <remarks>The molar mass here is the one the mixing momentum used, so the entrainment the design finds
    /// is the one the unit it specifies would report.</remarks>
    readonly record struct Accelerated(
        double MotiveVelocity, double SuctionVelocity, double MotiveMolarMass, double SuctionMolarMass);

    EjectorDesign Design(MaterialStream motive, MaterialStream suction, double dischargePressure,
        UnitContext context)
    {
        // The jet velocities depend only on the inlet states and the spec, not on the suction
        // flow, so one Accelerate call serves every ratio the search tries.
        var accelerated = Accelerate(motive, suction, context);
        double motiveMass = motive.TotalMolarFlow * accelerated.MotiveMolarMass;

        // The ratio is a mass ratio, converted to suction moles. For example, a ratio of 0.5 with
        // a motive mass flow of 2 gives a suction mass flow of 1, which is divided by the suction
        // molar mass to get moles.
        double Discharge(double ratio) =>
            Compute(motive, suction, ratio * motiveMass / accelerated.SuctionMolarMass,
                accelerated, context).DischargePressure;

        // A ratio of 0 means no suction, so this is the highest discharge the motive stream can
        // reach alone.
        double atMotive = Discharge(0);
        if (dischargePressure >= atMotive)
            return new EjectorDesign(EjectorDesignStatus.AboveMotiveAlone, 0, atMotive);
        // The discharge can never fall to the suction pressure at any finite ratio, so the case is
        // reported with an infinite ratio.
        if (dischargePressure <= suction.Pressure)
            return new EjectorDesign(EjectorDesignStatus.AtOrBelowSuction,
                double.PositiveInfinity, suction.Pressure);

        // Bracket the root, then bisect. The discharge falls as the ratio rises, so this interval is sign-definite.
        double low = 0, high = 1;
        double gap = Discharge(high) - dischargePressure;
        // The upper end doubles until the discharge drops below the target, and low keeps the last
        // ratio that was still above it. For example, if the discharge is above the target at 1
        // and 2 but below it at 4, the bracket becomes [2, 4]. If the discharge at 1 is already
        // low enough, the bracket stays [0, 1].
        for (int i = 0; i < 60 && gap > 0; i++)
        {
            low = high;
            high *= 2;
            gap = Discharge(high) - dischargePressure;
        }
        // After 60 doublings, the report gives the last ratio tried and the discharge it reached.
        if (gap > 0)
            return new EjectorDesign(EjectorDesignStatus.NotBracketed, high, gap + dischargePressure);

        const double PressureTolerance = 1e-9;
        for (int step = 0; step < 200; step++)
        {
            double middle = 0.5 * (low + high);
            double error = Discharge(middle) - dischargePressure;
            // The search stops when the pressure is within a relative 1e-9 of the target, or when
            // the bracket has shrunk to 1e-12 relative to its upper end.
            if (Math.Abs(error) <= PressureTolerance * dischargePressure
                || high - low <= 1e-12 * Math.Max(1, high))
                return new EjectorDesign(EjectorDesignStatus.Found, middle, error + dischargePressure);
            // A positive error means the discharge is still too high, so more entrainment is
            // needed and the lower bound moves up.
            if (error > 0) low = middle; else high = middle;
        }
        // If 200 halvings pass without meeting either test, the midpoint is still returned as
        // Found, together with the discharge recomputed there.
        return new EjectorDesign(EjectorDesignStatus.Found, 0.5 * (low + high),
            Discharge(0.5 * (low + high)));
    }

    EjectorReport RunCore(UnitInputs inlets, UnitContext context)
    {
        UnitFeeds.Require(Name, Inlets, inlets, context);
        var motive = UnitFeeds.Material(inlets, MotivePort)[0];
        var suction = UnitFeeds.Material(inlets, SuctionPort)[0];
        // Compute indexes the suction mole fractions by the motive component count, so the two
        // lists must be the same length.
        if (!ReferenceEquals(motive.Package, suction.Package) ||
            motive.MolarFlows.Count != suction.MolarFlows.Count)
            throw new UnitOperationException(Name, SuctionPort,
                Name + " inlets must share one fluid package and one component list.");

        if (ZeroFlow.Is(motive))
            throw new UnitOperationException(Name, MotivePort, Name + " has no motive flow to entrain with.");

        var accelerated = Accelerate(motive, suction, context);
        // A suction stream with zero flow is mixed as zero moles. This gives the motive-alone
        // discharge and an entrainment of 0.
        double suctionMoles = ZeroFlow.Is(suction) ? 0 : suction.TotalMolarFlow;
        return Compute(motive, suction, suctionMoles, accelerated, context);
    }

    Accelerated Accelerate(MaterialStream motive, MaterialStream suction, UnitContext context)
    {
        var package = motive.Package;
        double mixingPressure = Spec.MixingPressure;
        // The 1e-12 tolerance lets the mixing pressure equal the suction pressure despite
        // rounding.
        if (mixingPressure > suction.Pressure * (1 + 1e-12))
            throw new UnitOperationException(Name, SuctionPort,
                $"{Name} mixes at {mixingPressure:G6} Pa, above the suction pressure {suction.Pressure:G6} Pa: the suction cannot flow in.");
        // Writing the test as a negation also rejects a NaN motive pressure.
        if (!(motive.Pressure > mixingPressure))
            throw new UnitOperationException(Name, MotivePort,
                $"{Name} motive pressure {motive.Pressure:G6} Pa is not above the mixing pressure {mixingPressure:G6} Pa.");

        double motiveMass = FeedWeight.MolecularWeight(motive.Equilibrium, motive.MoleFractions.ToArray());
        double suctionMass = FeedWeight.MolecularWeight(suction.Equilibrium, suction.MoleFractions.ToArray());

        // The nozzle drops from the motive pressure to the mixing pressure.
        double nozzleDrop = Spec.NozzleEfficiency
            * (motive.Enthalpy - Isentropic(package, motive, mixingPressure, context));
        // Enthalpies here are per mole, as the mole-weighted mixing in Compute shows. Dividing by
        // the molar mass gives energy per mass, and the velocity is the square root of twice that
        // energy.
        double motiveVelocity = Math.Sqrt(2 * nozzleDrop / motiveMass);

        double suctionVelocity = 0;
        // Suction already at the mixing pressure enters with zero velocity, and a negative drop is
        // clamped to zero.
        if (suction.Pressure > mixingPressure)
        {
            double drop = Spec.SuctionEfficiency
                * (suction.Enthalpy - Isentropic(package, suction, mixingPressure, context));
            suctionVelocity = Math.Sqrt(2 * Math.Max(drop, 0) / suctionMass);
        }

        return new Accelerated(motiveVelocity, suctionVelocity, motiveMass, suctionMass);
    }

    EjectorReport Compute(MaterialStream motive, MaterialStream suction, double suctionMoles,
        Accelerated accelerated, UnitContext context)
    {
        var package = motive.Package;
        double mixingPressure = Spec.MixingPressure;
        int n = motive.MolarFlows.Count;

        double motiveMoles = motive.TotalMolarFlow;
        double motiveMass = accelerated.MotiveMolarMass;
        double suctionMass = accelerated.SuctionMolarMass;
        double motiveVelocity = accelerated.MotiveVelocity;
        double suctionVelocity = accelerated.SuctionVelocity;

        // The mixed velocity is the mass-weighted mean of the two jets, scaled by the mixing efficiency.
        double motiveFlow = motiveMoles * motiveMass;
        double suctionFlow = suctionMoles * suctionMass;
        double mixedVelocity = Spec.MixingEfficiency * (motiveFlow * motiveVelocity + suctionFlow * suctionVelocity)
            / (motiveFlow + suctionFlow);

        double moles = motiveMoles + suctionMoles;
        // The mixed enthalpy is the mole-weighted mean, and it includes the jets' kinetic energy.
        double enthalpy = (motiveMoles * motive.Enthalpy + suctionMoles * suction.Enthalpy) / moles;

        var z = new double[n];
        for (int i = 0; i < n; i++)
            z[i] = motive.MolarFlows[i] + suctionMoles * suction.MoleFractions[i];
        var mixed = z.Select(f => f / moles).ToArray();
        // This is the mixture's mean molar mass, which turns the per-mass kinetic energy into
        // per-mole energy to match the enthalpy.
        double massRatio = (motiveFlow + suctionFlow) / moles;

        // The kinetic energy of the mixed stream is taken from its enthalpy; the diffuser recovers its
        // efficiency's share of it as pressure.
        double kinetic = 0.5 * mixedVelocity * mixedVelocity * massRatio;
        double atMixing = enthalpy - kinetic;
        // This is the entropy of the static state at the mixing pressure; the diffuser compresses
        // along it.
        var mixedEntropy = UnitFlash.Flash(package, new FlashSpec.PH(mixingPressure, atMixing), mixed).Entropy;

        // Only the diffuser's share of the kinetic energy counts toward pressure rise. For
        // example, with an efficiency of 0.8, a fifth of the kinetic energy goes unrecovered.
        double hReal = atMixing + Spec.DiffuserEfficiency * kinetic;
        double discharge = DiffuserPressure(package, mixingPressure, mixedEntropy, hReal, mixed);
        var q = new FlashSpec.PH(discharge, enthalpy);
        // The outlet still carries the full mixed enthalpy, so energy is conserved overall;
        // diffuser losses show up only as a lower pressure.
        var leaves = MaterialStream.Adopt(package, UnitFlash.Flash(package, q, mixed), z, enthalpy, q);

        // The reported entrainment is a mass ratio, the same quantity EntrainmentFor searches on.
        double entrainment = motiveFlow > 0 ? suctionFlow / motiveFlow : 0;
        var result = new UnitResult([new PortFeed<MaterialStream>(OutletPort, [leaves])], [], null);
        return new EjectorReport(result, discharge, entrainment, motiveVelocity, suctionVelocity,
            mixedVelocity);
    }

    static double Isentropic(IFluidPackage package, MaterialStream stream, double pressure, UnitContext context)
    {
        // This cancellation check runs before every isentropic flash, so Accelerate can be
        // cancelled between flashes.
        context.Cancellation.ThrowIfCancellationRequested();
        double entropy = stream.Equilibrium.Entropy;
        return UnitFlash.Flash(package, new FlashSpec.PS(pressure, entropy), stream.MoleFractions.ToArray()).Enthalpy;
    }

    /// <summary>The discharge pressure at which the mixed stream, compressed at constant entropy, reaches the
    /// enthalpy the diffuser recovers. Enthalpy rises with pressure at constant entropy, so that point is
    /// unique.</summary>
    double DiffuserPressure(IFluidPackage package, double mixing, double entropy, double enthalpy, double[] z)
    {
        double Excess(double p) =>
            UnitFlash.Flash(package, new FlashSpec.PS(p, entropy), z).Enthalpy - enthalpy;

        // The search starts at the mixing pressure. If the recovered enthalpy is already reached
        // there, there is no pressure rise.
        double low = mixing, high = mixing;
        double gap = Excess(high);
        if (gap >= 0) return mixing;
        // The upper end grows by a factor of 1.5, up to about 3.7e10 times the mixing pressure
        // after 60 steps. For example, if the target is still missed at 10, 15 and 22.5 kPa but
        // reached at 33.75 kPa, the bracket becomes [22.5, 33.75] kPa.
        for (int i = 0; i < 60 && gap < 0; i++)
        {
            low = high;
            high *= 1.5;
            gap = Excess(high);
        }
        if (gap < 0)
            throw new UnitOperationException(Name, OutletPort,
                $"{Name} diffuser found no discharge pressure up to {high:G6} Pa.");

        // Bisecting in log pressure halves the ratio between the bounds rather than their
        // difference, which fits a bracket that may span many decades.
        var (l, h) = (Math.Log(low), Math.Log(high));
        for (int i = 0; i < 100 && h - l > 1e-12; i++)
        {
            double middle = 0.5 * (l + h);
            if (Excess(Math.Exp(middle)) < 0) l = middle; else h = middle;
        }
        return Math.Exp(0.5 * (l + h));
    }
}
