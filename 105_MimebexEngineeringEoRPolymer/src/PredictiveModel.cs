using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.Core.Validation;
using Mimebex.Numerics.Special;

namespace Mimebex.Engineering.EoR.Polymer;

/// <summary>
/// Predictive polymer-flood models: pattern mobility ratio, areal and vertical sweep, recovery, and a DOE-style polymer derivation.
/// </summary>
/// <remarks>Fractional flow and the mobility ratio use the CoreyWaterOil relative permeabilities; pattern sweep is the Dyes (1954) five-spot
/// breakthrough correlation with a logarithmic post-breakthrough growth; layer recovery uses the Welge recovery at the swept-zone throughput.</remarks>
public static class PredictiveModel
{
    /// <summary>
    /// Number of parallel permeability layers (equal pore volume) used to estimate vertical sweep efficiency.
    /// </summary>
    private const int LayerCount = 21;

    /// <summary>Integration steps over the injected pore volumes in the vertical sweep estimate.</summary>
    private const int TimeSteps = 400;

    /// <summary>
    /// Logarithmic slope of the areal sweep after breakthrough: E_A = E_A,BT + 0.2749·ln(W_inj / W_iBT), capped at 1.0.
    /// </summary>
    private const double DyesSlope = 0.2749;

    /// <summary>Mobility-ratio range over which the breakthrough sweep correlation is evaluated; inputs outside it are clamped.</summary>
    private const double MinChartMobilityRatio = 0.15;
    private const double MaxChartMobilityRatio = 10.0;

    /// <summary>
    /// Mobility ratio of the displacing bank at the Welge front.
    /// </summary>
    /// <param name="displacingViscosity">Aqueous-phase viscosity of the displacing bank.</param>
    /// <param name="oilViscosity">Reservoir degassed-oil viscosity.</param>
    /// <param name="rock">Two-phase Corey relative permeabilities.</param>
    public static double MobilityRatioAtBreakthrough(Viscosity displacingViscosity, Viscosity oilViscosity, CoreyWaterOil rock)
    {
        ArgumentNullException.ThrowIfNull(rock);
        ViscosityBounds.Any.Validate(displacingViscosity, nameof(displacingViscosity));
        ViscosityBounds.Any.Validate(oilViscosity, nameof(oilViscosity));
        return Front(displacingViscosity, oilViscosity, rock).MobilityRatio;
    }

    /// <summary>
    /// Dyes (1954) pattern areal sweep efficiency at breakthrough in a <b>five-spot</b> pattern,
    /// E_A = 0.54602036 + 0.03170817/M + 0.30222997·exp(−M) − 0.00509693·M, with M clamped to [0.15, 10] and the result capped at 1.0.
    /// </summary>
    /// <param name="mobilityRatio">Water/oil mobility ratio M.</param>
    public static double ArealSweepAtBreakthroughFiveSpot(double mobilityRatio)
    {
        // The bounds check comes before the clamp, so an M that passes the bounds but lies outside
        // [0.15, 10] still returns the end-point sweep.
        PolymerBounds.MobilityRatio.Validate(mobilityRatio, nameof(mobilityRatio));
        return BreakthroughArealSweep(mobilityRatio);
    }

    /// <summary>
    /// Five-spot areal sweep efficiency before and after breakthrough. Up to breakthrough E_A = E_A,BT·x; after it
    /// E_A = min(1, E_A,BT + 0.2749·ln x), where x = W_inj / W_iBT.
    /// </summary>
    /// <param name="mobilityRatio">Water/oil mobility ratio M.</param>
    /// <param name="injectedOverBreakthrough">Cumulative injected fluid expressed in units of breakthrough injection, W_inj / W_iBT.</param>
    public static double ArealSweepByDyes1954(double mobilityRatio, double injectedOverBreakthrough)
    {
        PolymerBounds.InjectedOverBreakthrough.Validate(injectedOverBreakthrough, nameof(injectedOverBreakthrough));
        return ArealSweep(ArealSweepAtBreakthroughFiveSpot(mobilityRatio), injectedOverBreakthrough);
    }

    /// <summary>
    /// Swept-zone injection ratio for the five-spot areal sweep model. Valid from breakthrough on (W_inj / W_iBT ≥ 1);
    /// equals 1 at breakthrough.
    /// </summary>
    /// <param name="arealSweepAtBreakthrough">Pattern areal sweep efficiency at breakthrough.</param>
    /// <param name="injectedOverBreakthrough">Cumulative injected fluid expressed in units of breakthrough injection, W_inj / W_iBT.</param>
    public static double SweptZoneInjectionRatio(double arealSweepAtBreakthrough, double injectedOverBreakthrough)
    {
        PolymerBounds.ArealSweepAtBreakthrough.Validate(arealSweepAtBreakthrough, nameof(arealSweepAtBreakthrough));
        PolymerBounds.InjectedOverBreakthrough.Validate(injectedOverBreakthrough, nameof(injectedOverBreakthrough));
        // Below breakthrough there is no swept-zone throughput. ArealSweepByDyes1954 accepts x < 1
        // because its linear branch covers it.
        if (injectedOverBreakthrough < 1.0)
            throw new ArgumentOutOfRangeException(nameof(injectedOverBreakthrough), injectedOverBreakthrough, "Swept-zone throughput is defined from breakthrough on (W_inj / W_iBT ≥ 1).");
        return InjectionRatio(arealSweepAtBreakthrough, injectedOverBreakthrough);
    }

    /// <summary>
    /// Vertical sweep of a stratified formation at a given injected pore-volume throughput: 21 parallel layers of equal pore volume with
    /// log-normal permeabilities from the Dykstra-Parsons coefficient are filled over 400 steps, each layer taking a share of the injection
    /// proportional to k/[s + M(1 − s)], where s is its watered fraction. A fully watered layer takes no more volume. The result is the
    /// mean watered fraction over the layers; a homogeneous formation gives min(1, injected pore volumes).
    /// </summary>
    /// <param name="dykstraParsons">
    /// Vₖ = 1 − (k_v)₅₀ /(k_v)₈₄.₁. Must be in [0, 1).
    /// </param>
    /// <param name="mobilityRatio">Mobility ratio of the displacing agent to the displaced fluid.</param>
    /// <param name="injectedPoreVolumes">Cumulative injected pore volumes.</param>
    public static double VerticalSweep(double dykstraParsons, double mobilityRatio, double injectedPoreVolumes)
    {
        PolymerBounds.DykstraParsons.Validate(dykstraParsons, nameof(dykstraParsons));
        PolymerBounds.MobilityRatio.Validate(mobilityRatio, nameof(mobilityRatio));
        PolymerBounds.PoreVolumes.Validate(injectedPoreVolumes, nameof(injectedPoreVolumes));
        if (injectedPoreVolumes <= 0.0)
            return 0.0;
        // With a homogeneous formation every layer would advance at the same speed, so the mean is
        // just the injected pore volumes, capped at one.
        if (dykstraParsons <= 1e-12)
            return Math.Min(1.0, injectedPoreVolumes);

        // Permeabilities are relative to the median (middle layer k = 1), so only their ratios
        // matter here.
        double[] ki = LayerPermeabilities(dykstraParsons, LayerCount);
        double[] watered = new double[LayerCount];
        double[] speed = new double[LayerCount];
        // Each step injects dietzDt pore volumes. While no layer is full, the shares across the
        // layers sum to LayerCount·dietzDt, so the mean watered fraction rises by exactly dietzDt
        // per step.
        double dietzDt = injectedPoreVolumes / TimeSteps;
        for (int step = 0; step < TimeSteps; step++)
        {
            double totalSpeed = 0.0;
            for (int i = 0; i < LayerCount; i++)
            {
                double s = Math.Clamp(watered[i], 0.0, 1.0);
                // A dry layer (s = 0) moves at k/M and a fully watered one (s = 1) at k. For M > 1
                // a layer speeds up as it waters out, so the fastest layers pull further ahead.
                speed[i] = ki[i] / (s + mobilityRatio * (1.0 - s));
                totalSpeed += speed[i];
            }
            if (totalSpeed <= 0.0)
                break;
            for (int i = 0; i < LayerCount; i++)
            {
                // The share computed for a full layer is not handed on to the other layers, so
                // once any layer fills, the mean rises by less than dietzDt per step.
                if (watered[i] < 1.0) // once a layer is fully watered its volume is invariant
                    watered[i] = Math.Min(1.0, watered[i] + speed[i] / totalSpeed * LayerCount * dietzDt);
            }
        }

        double sum = 0.0;
        for (int i = 0; i < LayerCount; i++)
            sum += Math.Clamp(watered[i], 0.0, 1.0);
        return sum / LayerCount;
    }

    /// <summary>
    /// Waterflood baseline and polymer-flood estimate for a stratified five-spot pattern; the polymer increment is scaled by the slug sufficiency.
    /// </summary>
    /// <param name="polymerViscosity">Polymer displacing-bank viscosity.</param>
    /// <param name="waterViscosity">Water viscosity of the waterflood baseline.</param>
    /// <param name="oilViscosity">Reservoir degassed-oil viscosity.</param>
    /// <param name="rock">Two-phase Corey relative permeabilities.</param>
    /// <param name="dykstraParsons">Vₖ = 1 − (k_v)₅₀/(k_v)₈₄ (Dykstra-Parsons 1950). Must be in [0, 1).</param>
    /// <param name="injectedPoreVolumes">Cumulative injected pore volumes.</param>
    /// <param name="slugPoreVolumes">Injected polymer slug pore volumes.</param>
    /// <param name="requiredSlugPoreVolumes">Slug pore volumes required for the full polymer effect; 0 means none required.</param>
    /// <param name="injectivityRatio">Injectivity ratio; the reported oil productivity is its reciprocal.</param>
    public static PfpmEstimate ByDoeStyle(
        Viscosity polymerViscosity,
        Viscosity waterViscosity,
        Viscosity oilViscosity,
        CoreyWaterOil rock,
        double dykstraParsons,
        double injectedPoreVolumes,
        double slugPoreVolumes,
        double requiredSlugPoreVolumes,
        double injectivityRatio)
    {
        ArgumentNullException.ThrowIfNull(rock);
        ViscosityBounds.Any.Validate(polymerViscosity, nameof(polymerViscosity));
        ViscosityBounds.Any.Validate(waterViscosity, nameof(waterViscosity));
        ViscosityBounds.Any.Validate(oilViscosity, nameof(oilViscosity));
        PolymerBounds.DykstraParsons.Validate(dykstraParsons, nameof(dykstraParsons));
        PolymerBounds.PoreVolumes.Validate(injectedPoreVolumes, nameof(injectedPoreVolumes));
        PolymerBounds.PoreVolumes.Validate(slugPoreVolumes, nameof(slugPoreVolumes));
        PolymerBounds.PoreVolumes.Validate(requiredSlugPoreVolumes, nameof(requiredSlugPoreVolumes));
        PolymerBounds.InjectivityRatio.Validate(injectivityRatio, nameof(injectivityRatio));

        // Both banks use the same layer shares, so the waterflood and polymer estimates see the
        // same heterogeneity.
        double[] layerShare = LayerThroughputShares(dykstraParsons);
        var waterpattern = Pattern(waterViscosity, oilViscosity, rock, layerShare, injectedPoreVolumes);
        var polymer = Pattern(polymerViscosity, oilViscosity, rock, layerShare, injectedPoreVolumes);

        // Fraction of the required slug actually injected, capped at 1.
        double slugSufficiency = requiredSlugPoreVolumes <= 0.0
            ? 1.0
            : Math.Min(1.0, slugPoreVolumes / requiredSlugPoreVolumes);

        // The increment is floored at zero, so the reported recovery is never below the waterflood
        // baseline.
        double enhancement = slugSufficiency * Math.Max(0.0, polymer.Recovery - waterpattern.Recovery);
        double recovery = waterpattern.Recovery + enhancement;
        double oilProductivity = 1.0 / injectivityRatio;

        return new PfpmEstimate(
            waterMobilityRatio: waterpattern.MobilityRatio,
            polymerMobilityRatio: polymer.MobilityRatio,
            waterArealSweep: waterpattern.ArealSweep,
            polymerArealSweep: polymer.ArealSweep,
            waterVerticalSweep: waterpattern.VerticalSweep,
            polymerVerticalSweep: polymer.VerticalSweep,
            waterfloodRecoveryOoip: waterpattern.Recovery,
            polymerRecoveryOoip: recovery,
            incrementalOoip: enhancement,
            slugFactor: slugSufficiency,
            injectivityRatio: injectivityRatio,
            throughputTimeRatio: oilProductivity,
            waterDisplacementEfficiency: waterpattern.Displacement,
            polymerDisplacementEfficiency: polymer.Displacement);
    }

    // Welge front state of one displacing fluid through Corey rock: fractional flow, saturation end points, front saturation and water cut, breakthrough pore volumes and mobility ratio.
    private readonly record struct WelgeFrontState(
        Func<double, double> FractionalFlow,
        double ConnateWater,
        double MaxWater,
        double FrontSaturation,
        double FrontWaterCut,
        double BreakthroughPoreVolumes,
        double MobilityRatio);

    // One bank's pattern average: mobility ratio, displacement, areal and vertical sweep, and recovery.
    private readonly record struct PatternState(double MobilityRatio, double Displacement, double ArealSweep, double VerticalSweep, double Recovery);

    // Welge front for the Corey rock: the front saturation and its water cut, the breakthrough pore volumes (S_f − S_wc)/f_w(S_f), and the mobility ratio from k_rw at min(S_max, S_wc + PV_BT) and k_ro at connate water.
    private static WelgeFrontState Front(Viscosity aqueousViscosity, Viscosity oilViscosity, CoreyWaterOil rock)
    {
        Func<double, double> waterCut = sw => FractionalFlow.WaterCut(sw, aqueousViscosity, oilViscosity, rock);
        double sw0 = rock.ConnateWater;
        double swMax = 1.0 - rock.ResidualOil;
        var curve = new WaterCutCurve(aqueousViscosity, oilViscosity, rock);
        var (frontSaturation, waterCutAtFront) = DisplacementDesign.WelgeFront(in curve, sw0, swMax);
        // Example: S_wc = 0.2, S_f = 0.6 and f_w(S_f) = 0.8 give (0.6 − 0.2)/0.8 = 0.5 pore
        // volumes to breakthrough.
        double breakthroughPoreVolumes = (frontSaturation - sw0) / waterCutAtFront;
        double krw = FractionalFlow.CoreyKrw(Math.Min(swMax, sw0 + breakthroughPoreVolumes), rock);
        double kro = FractionalFlow.CoreyKro(sw0, rock);
        // Example: k_rw = 0.3 at 1 cp and k_ro = 0.9 at 10 cp give (0.3/1)/(0.9/10) ≈ 3.33.
        double mobilityRatio = (krw / aqueousViscosity.CP) / (kro / oilViscosity.CP);
        return new WelgeFrontState(waterCut, sw0, swMax, frontSaturation, waterCutAtFront, breakthroughPoreVolumes, mobilityRatio);
    }

    // Pattern average of one bank: layer-by-layer swept and displaced fractions, the pattern areal sweep, vertical sweep as mean swept fraction over areal sweep, and the displaced fraction divided by the volumetric sweep.
    private static PatternState Pattern(Viscosity aqueousViscosity, Viscosity oilViscosity, CoreyWaterOil rock, double[] layerShare, double injectedPoreVolumes)
    {
        var front = Front(aqueousViscosity, oilViscosity, rock);
        double eaBt = BreakthroughArealSweep(front.MobilityRatio);   // Five-spot breakthrough sweep at the bank's mobility ratio.
        // This is the pattern-scale injection at breakthrough that layer throughputs are divided
        // by to get x.
        double wiBt = front.BreakthroughPoreVolumes * eaBt;          // Pattern breakthrough throughput: Welge breakthrough pore volumes × E_A at breakthrough.
        double watered = 1.0 - front.ConnateWater;

        // Zero injection returns before the layer loop, but the bank's mobility ratio is still
        // reported.
        if (injectedPoreVolumes <= 0.0)
            return new PatternState(front.MobilityRatio, 0.0, 0.0, 0.0, 0.0);

        double sumSwept = 0.0;                                       // Σ over layers of the swept fraction.
        double sumDisplaced = 0.0;                                   // Σ over layers of the displaced pore-volume fraction.
        foreach (double share in layerShare)
        {
            // A layer with share 2 sees twice the injected pore volumes of the pattern average.
            var (layerSwept, layerDisplaced) = Layer(front, eaBt, wiBt, share * injectedPoreVolumes);
            sumSwept += layerSwept;
            sumDisplaced += layerDisplaced;
        }
        double meanSwept = sumSwept / layerShare.Length;             // Mean swept fraction over the layers.
        // Dividing by 1 − S_wc, the initial oil saturation, turns the displaced pore-volume
        // fraction into a fraction of the oil in place.
        double displacement = Math.Clamp(sumDisplaced / layerShare.Length / watered, 0.0, 1.0);

        double arealSweep = ArealSweep(eaBt, injectedPoreVolumes / wiBt);
        // Areal × vertical is treated as the mean swept fraction, so vertical sweep is recovered
        // by division. Zero areal sweep gives zero instead of dividing by zero.
        double verticalSweep = arealSweep <= 0.0 ? 0.0 : Math.Min(1.0, meanSwept / arealSweep);
        double denominator = arealSweep * verticalSweep;             // Volumetric sweep.
        double recovery = denominator <= 0.0 ? 0.0 : displacement / denominator;
        return new PatternState(front.MobilityRatio, recovery, arealSweep, verticalSweep, displacement);
    }

    // One permeability layer: swept fraction from the areal sweep at the layer's relative throughput, and displaced fraction as swept fraction × Welge recovery at the swept-zone throughput.
    private static (double Swept, double Displaced) Layer(WelgeFrontState front, double eaBt, double wiBt, double injectedLayerPoreVolumes)
    {
        double wOverBt = injectedLayerPoreVolumes / wiBt;
        if (wOverBt <= 1.0)
            return (eaBt * wOverBt, injectedLayerPoreVolumes);

        double swept = ArealSweep(eaBt, wOverBt);
        double wRel = InjectionRatio(eaBt, wOverBt);                 // Swept-zone injection ratio at this layer's relative throughput.
        // The Welge recovery is read at the swept zone's own throughput: breakthrough pore volumes
        // scaled by the swept-zone injection ratio.
        double recovery = DisplacementDesign.WelgeRecovery(          // Welge recovery at the layer's swept-zone throughput.
            front.BreakthroughPoreVolumes * wRel,
            front.FractionalFlow,
            front.ConnateWater,
            front.MaxWater,
            front.FrontSaturation,
            front.FrontWaterCut);
        return (swept, swept * recovery);
    }

    // Dyes (1954) five-spot breakthrough sweep with M clamped to [0.15, 10]. Capped at 1.0.
    private static double BreakthroughArealSweep(double mobilityRatio)
    {
        // M is clamped rather than rejected, so any M above 10 gets the sweep at 10 and any M
        // below 0.15 the sweep at 0.15.
        double m = Math.Clamp(mobilityRatio, MinChartMobilityRatio, MaxChartMobilityRatio);
        // At M = 1 this gives 0.5460 + 0.0317 + 0.1112 − 0.0051 ≈ 0.684.
        double e = 0.54602036 + 0.03170817 / m + 0.30222997 * Math.Exp(-m) - 0.00509693 * m;
        return Math.Min(1.0, e);
    }

    // Areal sweep at throughput x = W_inj/W_iBT: linear E_A = ea_bt·x up to breakthrough, E_A = ea_bt + 0.2749·ln(x) after it, capped at 1.0.
    private static double ArealSweep(double eaBt, double x)
    {
        if (x <= 1.0) // Before/at breakthrough: linear areal sweep.
            return eaBt * x;
        return Math.Min(1.0, eaBt + DyesSlope * Math.Log(x));
    }

    // Swept-zone injection ratio for the logarithmic areal sweep above breakthrough, in closed form with the exponential integral; beyond the throughput at which the sweep reaches 1 it grows linearly.
    private static double InjectionRatio(double eaBt, double x)
    {
        double a = eaBt / DyesSlope;
        // Solves E_A,BT + 0.2749·ln x = 1 for x. For E_A,BT ≈ 0.684 (M = 1) this gives (1 −
        // 0.684)/0.2749 ≈ 1.15, so clip ≈ 3.16.
        double clip = Math.Exp((1.0 - eaBt) / DyesSlope); // Throughput at which the areal sweep reaches 1.
        // The logarithmic sweep is only meaningful up to full sweep, so the Ei terms are evaluated
        // no further than clip.
        double capped = Math.Min(x, clip);
        double ei = a + Math.Log(capped);
        // Closed form of the swept-zone injection ratio above breakthrough, with a =
        // E_A,BT/0.2749. At x = 1 the two Ei terms cancel and the ratio is exactly 1, which
        // matches the value at breakthrough.
        double ratio = 1.0 + a * Math.Exp(-a) * (ExponentialIntegral.Ei(ei) - ExponentialIntegral.Ei(a));
        if (x > clip) // Linear branch once the pattern is fully swept.
            ratio += eaBt * (x - clip);
        return ratio;
    }

    // Layer throughput shares Kᵢ / K̄ of the parallel layers under a log-normal permeability distribution with Vₖ = 1 − (k_v)₅₀/(k_v)₈₄ (log-standard deviation σ = −ln(1 − Vₖ)). A homogeneous rock (Vₖ ≤ 1e-12) is a single full-throughput layer.
    private static double[] LayerThroughputShares(double dykstraParsons)
    {
        if (dykstraParsons <= 1e-12)
            return [1.0];
        var k = LayerPermeabilities(dykstraParsons, LayerCount);
        // Dividing by the mean makes the shares average to 1, so the mean layer throughput equals
        // the injected pore volumes.
        double mean = k.Average();
        return k.Select(ki => ki / mean).ToArray();
    }

    /// <summary>
    /// Layer permeabilities of an equal-pore-volume, n-layer, log-normal distribution with σ = −ln(1 − Vₖ):
    /// the layer with cumulative probability p = (i + 0.5)/n gets k = exp(σ·√2·erf⁻¹(2p − 1)).
    /// </summary>
    private static double[] LayerPermeabilities(double v, int n)
    {
        // Vₖ must stay below 1 or the log diverges. For example, Vₖ = 0.5 gives σ = ln 2 ≈ 0.693,
        // so a layer one σ above the median has k = 2.
        double sigmaLn = -Math.Log(1.0 - v);
        double[] ratio = new double[n];
        for (int i = 0; i < n; i++)
        {
            // Midpoint probabilities keep p strictly inside (0, 1), where erf⁻¹(2p − 1) stays
            // finite. Layers come out in ascending permeability.
            double p = (i + 0.5) / n;
            double z = ErrorFunction.ErfInv(2.0 * p - 1.0) * Math.Sqrt(2.0);
            ratio[i] = Math.Exp(sigmaLn * z);
        }
        return ratio;
    }
}
