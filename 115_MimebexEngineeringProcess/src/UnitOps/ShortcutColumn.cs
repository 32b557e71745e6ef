using Mimebex.Engineering.Thermodynamics.Flash;
using Mimebex.Engineering.Thermodynamics.Models;

namespace Mimebex.Engineering.Process.UnitOps;

/// <summary>A distillation column sized by the Fenske and Underwood equations.</summary>
/// <remarks>
/// <para>
/// Shortcut columns are the preliminary sizing tool: from a feed, the two key components to be
/// separated and their recoveries, and a reflux ratio or a multiple of the minimum, they give the
/// minimum stages and reflux ratio, the operating stages, the rectifying and stripping split, the
/// condenser and reboiler duties, and the column overhead and bottoms at those operating conditions.
/// </para>
/// <para>
/// The method, and its limits, are in <see cref="ShortcutDistillation"/>. In short: Fenske at total
/// reflux gives the least stages, Underwood at minimum reflux gives the least reflux (both fed by one
/// relative volatility, taken constant across the column), Gilliland tells how many stages the
/// difference between them costs, and Kirkbride puts the feed stage.
/// </para>
/// <para>
/// The keys leave in the distillate at their specified recoveries; every other component is distributed
/// by its relative volatility at the Fenske minimum stages. The relative volatilities are the geometric
/// mean of those at the top and bottom equilibria, computed on the split products and revised until they
/// stop moving, and each outlet takes its own temperature, pressure and enthalpy from the flash at its
/// conditions.
/// </para>
/// <para>
/// The feed quality that Underwood works in is this same equilibrium read at the column pressures: the
/// bubble and dew states of the feed at the mean of top and bottom, and the fraction of the feed above
/// its bubble point.
/// </para>
/// </remarks>
public sealed class ShortcutColumn : IUnitOperation
{
    /// <summary>The name of this unit's one feed connection.</summary>
    public const string FeedPort = "feed";

    /// <summary>
    /// Vapour fraction that places a state just past its bubble point, or at 1 - Incipient just
    /// short of its dew point, rather than exactly at either end.
    /// </summary>
    private const double Incipient = 1e-4;

    /// <summary>Creates a shortcut column, and checks that its specification can be met.</summary>
    /// <param name="name">The unit's instance name.</param>
    /// <param name="spec">What the column splits sharply, where, and at what operating margins.</param>
    /// <exception cref="ArgumentException"><paramref name="name"/> is null or empty.</exception>
    public ShortcutColumn(string name, ShortcutColumnSpec spec)
    {
        Name = SpecRules.UnitName(name);
        Spec = spec ?? throw new ArgumentNullException(nameof(spec));
        Inlets = [ new(FeedPort, PortKind.Material, PortCount.Exactly(1)) ];
        Outlets = [
            new("distillate", PortKind.Material, PortCount.Exactly(1)),
            new("bottoms", PortKind.Material, PortCount.Exactly(1)),
            new("condenser", PortKind.Energy, PortCount.Exactly(1)),
            new("reboiler", PortKind.Energy, PortCount.Exactly(1))
        ];
    }

    /// <summary>The unit's instance name.</summary>
    public string Name { get; }

    /// <summary>The ports this unit accepts material and energy on.</summary>
    public IReadOnlyList<Port> Inlets { get; }

    /// <summary>The ports this unit can supply.</summary>
    public IReadOnlyList<Port> Outlets { get; }

    /// <summary>What the column splits sharply, where, and at what operating margins.</summary>
    public ShortcutColumnSpec Spec { get; }

    UnitResult IUnitOperation.Run(UnitInputs inlets, UnitContext context) => Run(inlets, context);

    /// <summary>Sizes the column for its feed.</summary>
    /// <param name="inlets">The boundaries that make this unit's source streams.</param>
    /// <param name="context">The externals the thermodynamics reads.</param>
    /// <exception cref="UnitOperationException">
    /// No material feed is wired, the spec names a key that is not among the feed's components, the light key
    /// is not more volatile than the heavy at the column temperature, nothing flows in, or reflux is set at
    /// or below its own minimum.
    /// </exception>
    public ShortcutColumnReport Run(UnitInputs inlets, UnitContext context) =>
        UnitFailures.Call(Name, "distillate", () => RunCore(inlets, context));

    private ShortcutColumnReport RunCore(UnitInputs inlets, UnitContext context)
    {
        var feed = UnitFeeds.Single(Name, Inlets, inlets, context, FeedPort);
        var package = feed.Package;
        // Keys are resolved before the flow check, so a misnamed key is reported even for an empty
        // feed.
        int light = Index(package, Spec.LightKey);
        int heavy = Index(package, Spec.HeavyKey);

        // Rejected here so the mole fractions and every later ratio have a nonzero flow to work
        // from.
        if (ZeroFlow.Is(feed))
        {
            throw new UnitOperationException(Name, "distillate", $"{Name} has no feed to separate.");
        }

        double[] composition = UnitFeeds.Fractions(feed);
        double[] flows = UnitFeeds.Flows(feed);
        int n = composition.Length;

        double top = Spec.TopPressure;
        double bottom = Spec.BottomPressure;
        double midPressure = 0.5 * (top + bottom);

        // The feed as Underwood reads it, at the column's mean pressure.
        var feedBubble = Flash(package, new FlashSpec.PVF(midPressure, Incipient, default), composition, context, "feed bubble");
        var feedDew = Flash(package, new FlashSpec.PVF(midPressure, 1 - Incipient, default), composition, context, "feed dew");
        // q is 1 at the bubble point and 0 at the dew point. Example: dew 40,000, bubble 10,000
        // and feed 25,000 J/mol give q = 15,000 / 30,000 = 0.5.
        double feedQuality = (feedDew.Enthalpy - feed.Enthalpy) / (feedDew.Enthalpy - feedBubble.Enthalpy);

        // First guess only. The loop below replaces it with volatilities taken from the split
        // products.
        double[] alpha = Relative(feedBubble, heavy);
        double[] distillate = new double[n];
        double[] bottoms = new double[n];
        // NaN until the first Split, which sets it on every pass.
        double minimumStages = double.NaN;

        void Split()
        {
            // Checked on every Split because alpha changes each pass. The negation also rejects
            // NaN.
            if (!(alpha[light] > 1))
            {
                throw new UnitOperationException(Name, "distillate",
                    $"{Name}: {Spec.LightKey} is not more volatile than {Spec.HeavyKey} (α {alpha[light]:G4}).");
            }

            minimumStages = ShortcutDistillation.MinimumStages(alpha[light],
                Spec.LightKeyRecovery, Spec.HeavyKeyRecovery);

            for (int i = 0; i < n; i++)
            {
                // The heavy key's recovery is to the bottoms, so its distillate share is one less
                // that recovery. The light key's recovery is to the distillate.
                double recovered = i == light ? Spec.LightKeyRecovery
                    : i == heavy ? 1 - Spec.HeavyKeyRecovery
                    : ShortcutDistillation.DistillateShare(alpha[i], minimumStages, Spec.HeavyKeyRecovery);

                distillate[i] = flows[i] * recovered;
                // Bottoms take the remainder, so distillate plus bottoms equals the feed flow for
                // every component.
                bottoms[i] = flows[i] - distillate[i];
            }
        }

        // ---- Fenske: the least stages ------------------------------------------------------
        // A total condenser's distillate is flashed just above its bubble point, a partial
        // condenser's just below its dew point.

        var overhead = feedBubble;
        var bottom0 = feedBubble;

        // Start from the feed's own relative volatilities.
        bool settled = false;
        // Each pass splits with the current alpha, flashes both products at their end pressures,
        // and takes new volatilities from them. The loop is capped at 50 passes.
        for (int pass = 0; pass < 50 && !settled; pass++)
        {
            Split();
            overhead = Flash(package,
                new FlashSpec.PVF(top, Spec.Condenser == CondenserKind.Total ? Incipient : 1 - Incipient, default),
                Fractions(distillate), context, "distillate");
            bottom0 = Flash(package,
                new FlashSpec.PVF(bottom, Incipient, default),
                Fractions(bottoms), context, "bottoms");

            double[] atTop = Relative(overhead, heavy);
            double[] atBottom = Relative(bottom0, heavy);

            double[] revised = new double[n];
            double change = 0;
            for (int i = 0; i < n; i++)
            {
                // Geometric mean: the relative volatility has no single value to take, and the
                // two ends are both evaluated at the compositions actually separated.
                revised[i] = Math.Sqrt(atTop[i] * atBottom[i]);
                // Largest relative change of any component. Settling needs every volatility to
                // agree within 1e-10.
                change = Math.Max(change, Math.Abs(revised[i] / alpha[i] - 1));
            }
            alpha = revised;
            settled = change < 1e-10;
        }

        if (!settled)
        {
            throw new UnitOperationException(Name, "distillate",
                $"{Name}: the volatilities did not settle in 50 passes of the Fenske split.");
        }

        // Split again so the products and minimum stages match the final alpha, not the alpha from
        // before the last revision.
        Split();

        // This implementation solves one Underwood root, between the keys. A component between the
        // keys in volatility would need a second root, so the keys must be adjacent: nothing may lie
        // between them.
        for (int i = 0; i < n; i++)
        {
            // The heavy key sits at exactly 1 and the light key at alpha[light]. Only values
            // strictly between the two are rejected.
            if (i != light && alpha[i] > 1 && alpha[i] < alpha[light])
            {
                throw new UnitOperationException(Name, "distillate",
                    $"{Name}: {package.Components[i]} lies between the keys in volatility. "
                    + "The shortcut's one Underwood root needs adjacent keys.");
            }
        }

        // ---- Underwood: the least reflux ---------------------------------------------------
        double root = ShortcutDistillation.UnderwoodRoot(alpha, composition, feedQuality);
        double minimumReflux = ShortcutDistillation.MinimumRefluxRatio(alpha, distillate, root);

        // An explicit ratio takes precedence over the multiple. Example: a multiple of 1.3 on a
        // minimum of 1.5 gives 1.95. A multiple of 1 or less fails the strict check below.
        double refluxRatio = Spec.RefluxRatio ?? Spec.RefluxMultiple!.Value * minimumReflux;
        if (!(refluxRatio > minimumReflux))
        {
            throw new UnitOperationException(Name, "distillate",
                $"{Name} reflux ratio {refluxRatio:G6} is not above the Underwood minimum {minimumReflux:G6}.");
        }

        // ---- Gilliland: the stages ---------------------------------------------------------
        double stages = ShortcutDistillation.Stages(minimumStages, minimumReflux, refluxRatio);

        // ---- Kirkbride: where the feed goes ------------------------------------------------
        double overheadTotal = distillate.Sum();
        double bottomTotal = bottoms.Sum();

        // Kirkbride reads the keys' feed fractions, the light key's fraction in the bottoms, the
        // heavy key's in the distillate, and both product totals. It returns rectifying over
        // stripping stages.
        double feedRatio = ShortcutDistillation.KirkbrideRatio(
            composition[light], composition[heavy],
            bottoms[light] / bottomTotal, distillate[heavy] / overheadTotal,
            bottomTotal, overheadTotal);

        // Example: 20 stages at a ratio of 1.5 give 8 stripping stages, leaving 12 rectifying.
        double stripping = stages / (1 + feedRatio);

        // ---- Duties ------------------------------------------------------------------------
        // The condenser condenses the reflux, and with a total condenser the distillate as well,
        // at the distillate's dew-to-bubble enthalpy difference; the reboiler closes the balance.
        var overheadVapour = Flash(package, new FlashSpec.PVF(top, 1 - Incipient, default), Fractions(distillate), context, "distillate dew");
        var overheadLiquid = Flash(package, new FlashSpec.PVF(top, Incipient, default), Fractions(distillate), context, "distillate bubble");

        // A total condenser condenses the distillate as well as the reflux; a partial one sends
        // the distillate out as vapour. Example: R = 2 and D = 10 mol/s give 30 mol/s total, 20
        // mol/s partial.
        double backTo = Spec.Condenser == CondenserKind.Total ? (refluxRatio + 1) * overheadTotal : refluxRatio * overheadTotal;
        double condenser = backTo * (overheadVapour.Enthalpy - overheadLiquid.Enthalpy);

        // Energy balance: F·hF + Qr = D·hD + B·hB + Qc. hD comes from the overhead flash, liquid
        // or vapour according to the condenser kind.
        double reboiler = bottomTotal * bottom0.Enthalpy + overheadTotal * overhead.Enthalpy
            + condenser - feed.TotalMolarFlow * feed.Enthalpy;

        // Both duties are sent out as magnitudes, so each must be positive. The negations also
        // catch NaN.
        if (!(condenser > 0) || !(reboiler > 0))
        {
            throw new UnitOperationException(Name, "reboiler",
                $"{Name} needs heat removed at the condenser and added at the reboiler: "
                + $"condenser {condenser:G6} W, reboiler {reboiler:G6} W.");
        }

        // The same states the last pass flashed the products at, attached to the outlet streams.
        var topSpec = new FlashSpec.PVF(top, Spec.Condenser == CondenserKind.Total ? Incipient : 1 - Incipient, default);
        var bottomSpec = new FlashSpec.PVF(bottom, Incipient, default);

        return new ShortcutColumnReport(
            new UnitResult(
                [
                    new PortFeed<MaterialStream>("distillate", [MaterialStream.Adopt(package, overhead, distillate, overhead.Enthalpy, topSpec)]),
                    new PortFeed<MaterialStream>("bottoms", [MaterialStream.Adopt(package, bottom0, bottoms, bottom0.Enthalpy, bottomSpec)])
                ],
                [
                    new PortFeed<EnergyStream>("condenser", [EnergyStream.OfMagnitude(EnergyKind.Heat, condenser)]),
                    new PortFeed<EnergyStream>("reboiler", [EnergyStream.OfMagnitude(EnergyKind.Heat, reboiler)])
                ],
                null),
            volatilities: alpha,
            feedQuality: feedQuality,
            minimumStages: minimumStages,
            underwoodRoot: root,
            minimumRefluxRatio: minimumReflux,
            refluxRatio: refluxRatio,
            stages: stages,
            rectifyingStages: stages - stripping,
            strippingStages: stripping,
            condenserDuty: condenser,
            reboilerDuty: reboiler,
            totalCondenser: Spec.Condenser == CondenserKind.Total);
    }

    private int Index(IFluidPackage package, string component)
    {
        for (int i = 0; i < package.Components.Count; i++)
        {
            // Ordinal match, so names that differ only in case are not the same component.
            if (string.Equals(package.Components[i], component, StringComparison.Ordinal))
            {
                return i;
            }
        }

        throw new UnitOperationException(Name, "distillate",
            $"{Name} key '{component}' is not a component of the feed: {string.Join(", ", package.Components)}.");
    }

    private PhaseEquilibrium Flash(IFluidPackage package, FlashSpec spec, double[] composition, UnitContext context, string what) =>
        UnitFlash.Once(Name, "distillate", package, spec, composition, context, "shortcut " + what);

    /// <summary>Volatility relative to the heavy key, at the K-values a state reports.</summary>
    private static double[] Relative(PhaseEquilibrium state, int heavy)
    {
        var alpha = new double[state.K.Length];
        for (int i = 0; i < alpha.Length; i++)
        {
            // Divides by the heavy key's own K, so the heavy key comes out at exactly 1.
            alpha[i] = state.K[i] / state.K[heavy];
        }
        return alpha;
    }

    /// <summary>Normalised component mole fractions from component molar flows.</summary>
    private static double[] Fractions(double[] flows)
    {
        double total = flows.Sum();
        return flows.Select(f => f / total).ToArray();
    }
}
