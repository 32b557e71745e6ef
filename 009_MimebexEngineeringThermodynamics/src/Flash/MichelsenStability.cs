using MathNet.Numerics;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using Mimebex.Engineering.Thermodynamics.Envelopes.CriticalPoint;
using Mimebex.Engineering.Thermodynamics.Eos;
using Mimebex.Engineering.Thermodynamics.Mixing;
using Mimebex.Engineering.Thermodynamics.Models;
using Mimebex.Numerics;

namespace Mimebex.Engineering.Thermodynamics.Flash;

/// <summary>
/// Michelsen's tangent-plane stability analysis, with nudged trials from both ends of the feed's critical-temperature spread.
/// </summary>
/// <remarks>
/// <para>
/// The stability function is
/// g=Σᵢ wᵢ[ln wᵢ+ln φᵢ(w)−ln zᵢ−ln φᵢᶠ], where the φᶠ arguments are the
/// fugacity coefficients of the feed in its own phase.
/// </para>
/// <para>
/// A vapour-like and a liquid-like trial both start from Wilson K-values. When
/// both are stable, nudged trials towards the heaviest and the lightest present
/// component may still find a lower tangent plane distance. A feed with a single
/// cubic root is labelled from the phase identification parameter, the
/// pseudo-critical temperature and the feed's critical temperature.
/// </para>
/// <para>
/// The unstable outcome stores every finite serious trial K, the larger trial
/// sum first, or the K of the winning nudged trial.
/// </para>
/// </remarks>
public static class MichelsenStability
{
	/// <summary>The iteration cap of each nudged tangent-plane trial.</summary>
	private const int NudgedTrialIterations = 100;

	/// <summary>A nudged trial must reach a tangent plane distance below the negative of this to count.</summary>
	private const double ContactFloor = 2e-10;

	/// <summary>
	/// The smallest margin below zero a serious trial's tangent plane distance must reach for the feed to be unstable.
	/// </summary>
	private const double NudgedTrialTpd = 2e-10;

	/// <summary>The mole fraction above which a component counts as present in the feed.</summary>
	private const double PresentFraction = 1e-10;

	/// <summary>Grid, in mole fraction, at which a feed's critical temperature is found and memoised.</summary>
	/// <remarks>
	/// One hundredth of a percent of a mole per component (a hundred parts per
	/// million).
	/// </remarks>
	internal const double CriticalCompositionGrid = 0.0001;

	/// <summary>The number of memoised compositions per EoS at which the memo is cleared.</summary>
	private const int CriticalCacheLimit = 4096;

	/// <summary>The gas constant, in J/(mol·K).</summary>
	private const double GasConstant = 8.314462618;

	/// <summary>
	/// A representative's critical temperatures, keyed by feed composition and held weakly by EoS.
	/// </summary>
	/// <remarks>
	/// The inner key is the shared <see cref="CriticalCompositionKey"/>.
	/// </remarks>
	private static readonly ConditionalWeakTable<CubicEoS, ConcurrentDictionary<CriticalCompositionKey, CriticalTemperatures>> s_criticalTemperatures = new();

	// Scratch for the key: one per thread, grown on demand, so an ordinary probe allocates nothing.
	[ThreadStatic]
	private static Stack<long[]> s_keyBuffers;

	/// <summary>
	/// Evaluates stability of the feed at (T, P).
	/// </summary>
	/// <returns>
	/// true if stable under both trial phases and any nudged trial; false if a non-trivial alternative phase is predicted.
	/// </returns>
	public static bool IsStable(
		CubicEoS eos,
		Mixture feed,
		double T,
		double P,
		double tolEquilibrium = 1e-10,
		double tolTrivial = 1e-10,
		double tolSaturation = 1e-10,
		int maxIter = 1000)
	{
		// Every Take is paired with a Release in the finally, including when Analyze throws.
		FlashScratch scratch = FlashScratch.Take(feed.N, 0);

		try
		{
			// The internal Analyze reads A and B from the scratch, so both must be filled before
			// the call.
			eos.FillComponentA(T, scratch.A);
			eos.FillComponentB(scratch.B);
			// The label is discarded here, so label: false skips the critical-temperature solve.
			StabilityResult result = Analyze(eos, feed, T, P, scratch, nudgedTrials: true, tolEquilibrium, tolTrivial, tolSaturation, maxIter, label: false);

			return result.IsStable;
		}
		finally
		{
			scratch.Release();
		}
	}

	/// <summary>
	/// Evaluates stability and returns the full result, including the feed's phase label.
	/// </summary>
	public static StabilityResult Analyze(
		CubicEoS eos,
		Mixture feed,
		double T,
		double P,
		double tolEquilibrium = 1e-10,
		double tolTrivial = 1e-10,
		double tolSaturation = 1e-10,
		int maxIter = 1000)
	{
		FlashScratch scratch = FlashScratch.Take(feed.N, 0);

		try
		{
			eos.FillComponentA(T, scratch.A);
			eos.FillComponentB(scratch.B);
			return Analyze(eos, feed, T, P, scratch, nudgedTrials: true, tolEquilibrium, tolTrivial, tolSaturation, maxIter);
		}
		finally
		{
			scratch.Release();
		}
	}

	/// <summary>
	/// Stability with the component A and B parameters already filled into the scratch.
	/// </summary>
	internal static StabilityResult Analyze(
		CubicEoS eos,
		Mixture feed,
		double T,
		double P,
		FlashScratch scratch,
		bool nudgedTrials,
		double tolEquilibrium = 1e-10,
		double tolTrivial = 1e-10,
		double tolSaturation = 1e-10,
		int maxIter = 1000,
		bool label = true)
	{
		ArgumentNullException.ThrowIfNull(eos);
		ArgumentNullException.ThrowIfNull(feed);

		double[] z = feed.MoleFractionsArray;
		Component[] components = feed.ComponentsArray;
		double[] componentA = scratch.A;
		double[] componentB = scratch.B;

		(double[] lnPhiFeed, double feedResidualGibbs, double feedZ, bool feedPhasePriorVapour, bool apparentPureLiquid) =
			FeedRoot(eos, T, P, feed, componentA, componentB, criticalSolve: false, scratch);

		double[] wilson = WilsonK.Estimate(T, P, components);

		TrialOutcome vapourTrial = TrialStable(
			eos, T, P, z, lnPhiFeed, wilson, componentA, componentB, scratch,
			vapour: true, tolEquilibrium, tolTrivial, tolSaturation, maxIter);

		TrialOutcome liquidTrial = TrialStable(
			eos, T, P, z, lnPhiFeed, wilson, componentA, componentB, scratch,
			vapour: false, tolEquilibrium, tolTrivial, tolSaturation, maxIter);

		bool stable = vapourTrial.Stable && liquidTrial.Stable;
		// With both trials stable this list is empty.
		IReadOnlyList<double[]> trialKValues = UnstableTrialKValues(vapourTrial, liquidTrial);

		// Both serious trials stable: nudged trials from the ends of the feed's
		// spread may still find a second phase.
		if (stable && nudgedTrials)
		{
			double[]? nudged = NudgedTrialK(eos, T, P, feed, lnPhiFeed, feedZ, scratch);

			if (nudged is not null)
			{
				stable = false;
				// The nudged K replaces the empty list as the only trial K.
				trialKValues = [nudged];
			}
		}

		// FeedRoot ran without the critical solve. A stable single-root feed is relabelled here
		// with it, and only when a label was asked for.
		if (stable && label && apparentPureLiquid)
		{
			feedPhasePriorVapour = !SingleRootIsLiquid(eos, feed, T, P, feedZ, criticalSolve: true);
		}

		return new StabilityResult(stable, feedPhasePriorVapour, feedZ) { TrialKValues = trialKValues, FeedResidualGibbs = feedResidualGibbs };
	}

	/// <summary>
	/// Nudges the feed towards its heaviest and its lightest present component and keeps the trial with the lower tangent plane distance.
	/// </summary>
	/// <param name="feedZ">
	/// The feed root's Z factor, already computed by <see cref="Analyze(CubicEoS, Mixture, double, double, double, double, double, int)"/>,
	/// against which the trial's root decides the orientation of the returned K-values.
	/// </param>
	private static double[]? NudgedTrialK(
		CubicEoS eos,
		double T,
		double P,
		Mixture feed,
		double[] lnPhiFeed,
		double feedZ,
		FlashScratch scratch)
	{
		double[] z = feed.MoleFractionsArray;
		int n = z.Length;

		// A pure feed has no second composition to try.
		if (n < 2)
		{
			return null;
		}

		CubicFugacityProvider fugacity = new(eos, scratch);
		double[] negativeLnPhi = new double[n];

		for (int i = 0; i < n; i++)
		{
			// Despite its name, this holds ln zᵢ + ln φᵢᶠ, the feed's tangent-plane intercept. The
			// 1e-300 floor keeps an absent component finite, at about −690.8.
			negativeLnPhi[i] = Math.Log(Math.Max(z[i], 1e-300)) + lnPhiFeed[i];
		}

		// Starting at −ContactFloor means a nudged trial is kept only when its distance drops
		// below −2e-10.
		double bestTrialSum = -ContactFloor;
		double[]? bestW = null;
		Mimebex.Engineering.Thermodynamics.Eos.Phase bestPhase = Mimebex.Engineering.Thermodynamics.Eos.Phase.Vapor;
		IReadOnlyList<double[]> nudgedTrials = [z];
		Component[] components = feed.ComponentsArray;

		// The ends of the spread are the present components with the highest and
		// the lowest critical temperature.
		int heaviest = -1;
		int lightest = -1;

		for (int i = 0; i < n; i++)
		{
			if (z[i] > PresentFraction)
			{
				if (heaviest < 0 || components[i].Tc > components[heaviest].Tc)
				{
					heaviest = i;
				}

				if (lightest < 0 || components[i].Tc < components[lightest].Tc)
				{
					lightest = i;
				}
			}
		}

		// Either no component exceeds PresentFraction or only one does. There is then no spread to
		// nudge along.
		if (heaviest < 0 || heaviest == lightest)
		{
			return null;
		}

		int[] spreadEnds = [heaviest, lightest];

		foreach (int carrier in spreadEnds)
		{
			double[] nudgedTrial = MultiphaseSplit.Nudged(z, carrier);

			(double negativeTrialSum, double[] w, bool invalid) = MultiphaseSplit.TangentPlaneTrial(fugacity, T, P, negativeLnPhi, nudgedTrial, nudgedTrials, scratch, NudgedTrialIterations, accelerate: true);

			if (invalid || !w.All(double.IsFinite))
			{
				continue;
			}

			// The ln φ of w read in the sum below come from scratch.LnPhi as handed to
			// LowerGibbsRoot, so this call must come first.
			Mimebex.Engineering.Thermodynamics.Eos.Phase winning = fugacity.LowerGibbsRoot(T, P, w, scratch.LnPhi).Root;
			double dualTpd = 0.0;

			for (int i = 0; i < n; i++)
			{
				// Components with wᵢ = 0 are skipped, since wᵢ ln wᵢ tends to 0.
				if (w[i] > 0.0)
				{
					dualTpd += w[i] * (Math.Log(w[i]) + scratch.LnPhi[i] - negativeLnPhi[i]);
				}
			}

			if (dualTpd < bestTrialSum)
			{
				bestTrialSum = dualTpd;
				bestW = w;
				bestPhase = winning;
			}
		}

		if (bestW is null)
		{
			return null;
		}

		double[] zTrial = eos.Z(T, P, Mixture.CreateUnchecked(components: feed.ComponentsArray, z: bestW));
		// Roots come ordered, so [0] is the liquid root and [^1] the vapour root. A trial Z of 0.9
		// against a feed Z of 0.1 makes the trial the lighter phase.
		bool trialIsLighter = (bestPhase is Mimebex.Engineering.Thermodynamics.Eos.Phase.Liquid ? zTrial[0] : zTrial[^1]) > feedZ;
		double[] k = new double[n];

		for (int i = 0; i < n; i++)
		{
			// A trial lighter than the feed is the vapour, so K = w/z; otherwise
			// the feed is the vapour and K = z/w.
			double ki = trialIsLighter
				? bestW[i] / Math.Max(z[i], 1e-300)
				: z[i] / Math.Max(bestW[i], 1e-300);

			// Clamping keeps each K in [1e-30, 1e30] even where one side's fraction sits at the
			// 1e-300 floor.
			k[i] = Math.Clamp(ki, 1e-30, 1e30);
		}

		return k;
	}

	/// <summary>
	/// The K-values of the unstable trials whose K-values are all finite, the larger trial sum first.
	/// </summary>
	private static IReadOnlyList<double[]> UnstableTrialKValues(
		TrialOutcome vapourTrial,
		TrialOutcome liquidTrial)
	{
		List<TrialOutcome> unstableTrials = new(2);

		if (!vapourTrial.Stable)
		{
			unstableTrials.Add(vapourTrial);
		}

		if (!liquidTrial.Stable)
		{
			unstableTrials.Add(liquidTrial);
		}

		// Trials with any non-finite K are dropped. The rest are ordered by descending trial sum.
		return [.. unstableTrials.Where(t => t.K.All(double.IsFinite)).OrderByDescending(t => t.TrialSum).Select(t => t.K)];
	}

	/// <summary>
	/// Li's rule: vapour when T exceeds the mean critical temperature weighted by each component's share of critical volume.
	/// </summary>
	public static bool LiLabelIsVapour(Component[] components, double[] z, double T)
	{
		double pci = 0d;
		double weight = 0d;

		for (int i = 0; i < components.Length; i++)
		{
			double volumeShare = CriticalVolume(components[i]) * z[i];

			pci += components[i].Tc * volumeShare;
			weight += volumeShare;
		}

		// With no positive volume share, for example all z zero, the feed is not labelled vapour.
		if (weight <= 0d)
		{
			return false;
		}

		return T > pci / weight;
	}

	/// <summary>The component's critical volume: the tabulated value, else from Zc, else from Zc = 0.27.</summary>
	public static double CriticalVolume(Component c)
	{
		if (c.Vc is > 0d)
		{
			return c.Vc.Value;
		}

		if (c.Zc is > 0d)
		{
			// Vc = Zc·R·Tc/Pc, in the units Pc implies. Zc 0.27, Tc 190.6 and Pc 4.6e6 give about
			// 9.30e-5.
			return c.Zc.Value * GasConstant * c.Tc / c.Pc;
		}

		// 0.27 times the gas constant.
		return 2.2449049068600004 * c.Tc / c.Pc;
	}

	/// <summary>
	/// The phase identification parameter Π = v[(∂²P/∂T∂v)/(∂P/∂T) − (∂²P/∂v²)/(∂P/∂v)] of a cubic root.
	/// </summary>
	/// <returns>Π, above 1 for a liquid-like root; NaN where it is undefined.</returns>
	public static double PhaseIdentificationParameter(CubicEoS eos, Mixture mixture, double T, double v)
	{
		ArgumentNullException.ThrowIfNull(eos);
		ArgumentNullException.ThrowIfNull(mixture);

		double am = eos.Am(T, mixture);
		double bm = eos.Bm(T, mixture);
		double dAmDT = eos.DAmDT(T, mixture);
		double u = eos.Equation.U;
		double w = eos.Equation.W;
		double vMinusB = v - bm;
		double denominator = v * v + u * bm * v + w * bm * bm;

		// The negated comparisons also reject NaN inputs. v must exceed bm, or ln and the (v − b)
		// powers lose meaning.
		if (!(vMinusB > 0d) || !(denominator > 0d) || !double.IsFinite(am) || !double.IsFinite(dAmDT))
		{
			return double.NaN;
		}

		double rt = GasConstant * T;
		double dDenominatorDv = 2d * v + u * bm;
		double denominatorSquared = denominator * denominator;
		double dPdv = -rt / (vMinusB * vMinusB) + am * dDenominatorDv / denominatorSquared;
		double d2Pdv2 = 2d * rt / (vMinusB * vMinusB * vMinusB) + 2d * am * (denominator - dDenominatorDv * dDenominatorDv) / (denominatorSquared * denominator);
		double dPdT = GasConstant / vMinusB - dAmDT / denominator;
		double d2PdTdv = -GasConstant / (vMinusB * vMinusB) + dAmDT * dDenominatorDv / denominatorSquared;
		double dBmDT = eos.DBmDT(T, mixture);

		// A temperature-dependent b adds these terms to ∂P/∂T and ∂²P/∂T∂v. With dBmDT zero they
		// vanish.
		if (dBmDT != 0d)
		{
			double dDenominatorDb = u * v + 2d * w * bm;
			double vMinusBSquared = vMinusB * vMinusB;

			dPdT += rt * dBmDT / vMinusBSquared + am * dDenominatorDb * dBmDT / denominatorSquared;
			d2PdTdv += -2d * rt * dBmDT / (vMinusBSquared * vMinusB) + am * dBmDT * (u * denominator - 2d * dDenominatorDv * dDenominatorDb) / (denominatorSquared * denominator);
		}

		// Both derivatives are divisors in Π.
		if (!(Math.Abs(dPdv) > 0d) || !(Math.Abs(dPdT) > 0d))
		{
			return double.NaN;
		}

		double pi = v * (d2PdTdv / dPdT - d2Pdv2 / dPdv);

		if (!double.IsFinite(pi))
		{
			return double.NaN;
		}

		return pi;
	}

	/// <summary>Whether the mixture's root at (T, P) is labelled vapour.</summary>
	internal static bool PrefersVapourRoot(CubicEoS eos, Mixture mixture, double T, double P)
	{
		FlashScratch scratch = FlashScratch.Take(mixture.N, 0);

		try
		{
			return PrefersVapourRoot(eos, mixture, T, P, scratch);
		}
		finally
		{
			scratch.Release();
		}
	}

	/// <summary>Whether the mixture's root at (T, P) is labelled vapour, using the given scratch.</summary>
	internal static bool PrefersVapourRoot(CubicEoS eos, Mixture mixture, double T, double P, FlashScratch scratch)
	{
		double[] componentA = scratch.A;
		double[] componentB = scratch.B;

		eos.FillComponentA(T, componentA);
		eos.FillComponentB(componentB);

		return FeedRoot(eos, T, P, mixture, componentA, componentB, criticalSolve: true, scratch).PriorVapour;
	}

	/// <summary>
	/// Picks the feed's root: the lower-Gibbs one of two distinct roots, else the label of the single root,
	/// else the one whose Z is at least 0.3.
	/// </summary>
	/// <returns>The root's ln φ, its residual Gibbs sum, its Z, whether it is vapour, and whether the feed has a single root.</returns>
	private static (double[] LnPhi, double ResidualGibbs, double Z, bool PriorVapour, bool SingleRoot) FeedRoot(
		CubicEoS eos,
		double T,
		double P,
		Mixture feed,
		double[] componentA,
		double[] componentB,
		bool criticalSolve,
		FlashScratch scratch)
	{
		double[] z = feed.MoleFractionsArray;
		int n = z.Length;
		double[] roots = eos.Z(T, P, feed);
		double zLiquid = roots[0];
		double zVapour = roots[^1];

		eos.ValidateConsistentWith(feed);

		double[] phi = scratch.PhiFeed;
		double[] lnPhiLiquid = scratch.LnFeedL;
		double[] lnPhiVapour = scratch.LnFeedV;
		double gibbsLiquid = 0d;
		double gibbsVapour = 0d;

		// The liquid and vapour fills share the phi buffer, so the liquid ln φ must be copied out
		// before the vapour fill overwrites it.
		eos.FillFugacityCoefficient(T, P, z, Mimebex.Engineering.Thermodynamics.Eos.Phase.Liquid, componentA, componentB, phi);

		for (int i = 0; i < n; i++)
		{
			lnPhiLiquid[i] = Math.Log(Math.Max(phi[i], 1e-300));
			gibbsLiquid += z[i] * lnPhiLiquid[i];
		}

		eos.FillFugacityCoefficient(T, P, z, Mimebex.Engineering.Thermodynamics.Eos.Phase.Vapor, componentA, componentB, phi);

		for (int i = 0; i < n; i++)
		{
			lnPhiVapour[i] = Math.Log(Math.Max(phi[i], 1e-300));
			gibbsVapour += z[i] * lnPhiVapour[i];
		}

		// Roots closer than 1e-8 count as one root.
		bool twoRoots = Math.Abs(zLiquid - zVapour) > 1e-08;
		bool vapour;

		// Gibbs sums within 1e-14 of each other cannot choose a root, and the Z rule below decides
		// instead.
		if (twoRoots && Math.Abs(gibbsLiquid - gibbsVapour) > 1e-14)
		{
			vapour = gibbsVapour < gibbsLiquid;
		}
		else if (!twoRoots)
		{
			vapour = !SingleRootIsLiquid(eos, feed, T, P, zVapour, criticalSolve);
		}
		else
		{
			// The larger of two distinct roots decides: Z ≥ 0.3 labels the feed vapour.
			vapour = Math.Max(zLiquid, zVapour) >= 0.3;
		}

		if (vapour)
		{
			return (lnPhiVapour, gibbsVapour, zVapour, true, !twoRoots);
		}

		return (lnPhiLiquid, gibbsLiquid, zLiquid, false, !twoRoots);
	}

	/// <summary>
	/// Labels a single cubic root liquid from the phase identification parameter, then the pseudo-critical
	/// temperature, then the feed's critical temperature or Li's rule.
	/// </summary>
	private static bool SingleRootIsLiquid(
		CubicEoS eos,
		Mixture feed,
		double T,
		double P,
		double zFactor,
		bool criticalSolve)
	{
		// No pressure or no volume: the root is not called liquid.
		if (!(P > 0d) || !(zFactor > 0d))
		{
			return false;
		}

		// At Z = 0.05, T = 300 and P = 1e7, v ≈ 0.05 × 8.314 × 300 / 1e7 ≈ 1.25e-5.
		double v = zFactor * GasConstant * T / P;

		// A NaN Π fails this test, so an undefined Π labels the root vapour.
		if (!(PhaseIdentificationParameter(eos, feed, T, v) > 1d))
		{
			return false;
		}
		else
		{
			// ... then a pseudocritical rule, which a multicomponent feed holding
			// carbon dioxide is not judged by.
			if (T <= feed.PseudoCriticalTemperature && (feed.N == 1 || !HoldsCarbonDioxide(feed)))
			{
				return true;
			}

			// ... then the feed's own critical temperature, for every other
			// multicomponent feed, with Li's rule where it is unavailable.
			if (feed.N == 1)
			{
				return false;
			}

			// The critical solve runs only when asked for and under van der Waals mixing. A NaN
			// here falls back to Li's rule.
			double tCritical = criticalSolve && eos.MixingRule is VanDerWaalsMixing
				? LabelCriticalTemperature(eos, feed)
				: double.NaN;

			return double.IsFinite(tCritical)
				? T <= tCritical
				: !LiLabelIsVapour(feed.ComponentsArray, feed.MoleFractionsArray, T);
		}
	}

	/// <summary>Whether the feed holds any carbon dioxide.</summary>
	private static bool HoldsCarbonDioxide(Mixture feed)
	{
		Component[] components = feed.ComponentsArray;
		double[] z = feed.MoleFractionsArray;

		for (int i = 0; i < components.Length; i++)
		{
			// An absent component answers before its name is looked up.
			if (z[i] > 0 && ComponentDatabase.TryGet(components[i].Name, out Component c) && c.Name == "carbon dioxide")
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Quantises each component's mole fraction to the <see cref="CriticalCompositionGrid"/> and writes the exact bits.
	/// </summary>
	/// <remarks>
	/// Two compositions in the same cell give the same bits, and the memo serves
	/// one critical temperature for both.
	/// </remarks>
	internal static void FillCriticalCompositionBits(double[] z, long[] bits)
	{
		for (int i = 0; i < z.Length; i++)
		{
			// The stored bits are those of the rounded cell index. z = 0.123456 gives 1234.56,
			// which rounds to 1235.0.
			bits[i] = BitConverter.DoubleToInt64Bits(Math.Round(z[i] / CriticalCompositionGrid));
		}
	}

	/// <summary>The composition key of <paramref name="z"/>, in its own buffer.</summary>
	internal static CriticalCompositionKey CriticalCompositionKeyOf(double[] z)
	{
		long[] bits = new long[z.Length];
		FillCriticalCompositionBits(z, bits);

		return new CriticalCompositionKey(bits, z.Length);
	}

	/// <summary>A full-length representative from one memo key's cell centre, renormalised after independent component rounding.</summary>
	internal static double[] CriticalCompositionRepresentative(long[] bits, int count)
	{
		double[] representative = new double[count];
		double sum = 0.0;

		for (int i = 0; i < count; i++)
		{
			// The bits decode to cell indices, and dividing by their sum turns them into
			// fractions. Indices 3333, 3333 and 3333 give 1/3 each. If every index is zero, the
			// fractions become uniform.
			representative[i] = BitConverter.Int64BitsToDouble(bits[i]);
			sum += representative[i];
		}

		for (int i = 0; i < count; i++)
		{
			representative[i] = sum == 0.0 ? 1.0 / count : representative[i] / sum;
		}

		return representative;
	}

	/// <summary>Hands back a key buffer <see cref="RentKeyBuffer"/> rented.</summary>
	private static void ReturnKeyBuffer(long[] buffer)
	{
		(s_keyBuffers ??= new()).Push(buffer);
	}

	/// <summary>The feed's own critical temperature: first arrival on the critical surface.</summary>
	internal static double CriticalTemperature(CubicEoS eos, Mixture feed)
	{
		// Reading Value runs the solve on first use and is served from the memo afterwards.
		return CriticalTemperaturesFor(eos, feed).FirstArrival.Value;
	}

	/// <summary>The critical temperature at the feed's grid-cell representative, used for phase labels.</summary>
	internal static double LabelCriticalTemperature(CubicEoS eos, Mixture feed)
	{
		return CriticalTemperaturesFor(eos, feed).Representative.Value;
	}

	/// <summary>The shared memo behind every critical-temperature use-site.</summary>
	/// <remarks>
	/// Memoises both critical temperatures under the composition at the
	/// <see cref="CriticalCompositionGrid"/>. The representative is the cell centre,
	/// with each component rounded independently and the whole vector renormalised;
	/// the first arrival is solved at the feed that first reached the cell.
	/// </remarks>
	private static CriticalTemperatures CriticalTemperaturesFor(CubicEoS eos, Mixture feed)
	{
		ConcurrentDictionary<CriticalCompositionKey, CriticalTemperatures> cache =
			s_criticalTemperatures.GetValue(eos, _ => new());

		double[] z = feed.MoleFractionsArray;
		int n = z.Length;
		// Probe with a scratch buffer: a hit is then allocation-free.
		long[] probeBits = RentKeyBuffer(n);

		FillCriticalCompositionBits(z, probeBits);

		// The rented buffer may be longer than n. The key compares only the first n entries.
		if (cache.TryGetValue(new CriticalCompositionKey(probeBits, n), out CriticalTemperatures? cached))
		{
			ReturnKeyBuffer(probeBits);
			return cached;
		}

		// Lazy defers the solve until a value is read, so an entry that is never read costs no
		// solve. The first arrival is always solved at the feed that created the entry.
		Lazy<double> first = new(() => SolveCriticalTemperature(eos, feed));

		// A miss keeps its own copy of those bits, because this scratch buffer is
		// reused by the very next probe on the thread.
		long[] owned = new long[n];
		Array.Copy(probeBits, owned, n);
		ReturnKeyBuffer(probeBits);

		// Where the feed already is the cell's representative, the first-arrival
		// solve serves for both.
		Lazy<double> representative = new(() =>
		{
			try
			{
				double[] snapped = CriticalCompositionRepresentative(owned, n);

				// Exact equality reuses the first-arrival solve only when the snapped vector
				// matches bit for bit.
				if (z.AsSpan().SequenceEqual(snapped))
				{
					return first.Value;
				}

				return SolveCriticalTemperature(
					eos, Mixture.FromFractions(feed.ComponentsArray, snapped));
			}
			catch (Exception exception) when (
				exception is ArgumentException or
				InvalidOperationException or
				NotSupportedException or
				ArithmeticException or
				NonConvergenceException)
			{
				// NaN sends the labeller to Li's rule.
				return double.NaN;
			}
		});

		// Bounded memo: clearing at the limit stands in for eviction.
		if (cache.Count >= CriticalCacheLimit)
		{
			cache.Clear();
		}

		CriticalTemperatures entry = new(first, representative);

		// The indexer stores or replaces, so a concurrent miss on the same cell leaves a single
		// entry.
		cache[new CriticalCompositionKey(owned, n)] = entry;

		return entry;
	}

	/// <summary>Rents a key buffer, reusing this thread's if one is there.</summary>
	private static long[] RentKeyBuffer(int count)
	{
		Stack<long[]>? free = s_keyBuffers;

		// Buffers shorter than count are popped and dropped, not returned to the stack.
		while (free is { Count: > 0 })
		{
			long[] buffer = free.Pop();

			if (buffer.Length >= count)
			{
				return buffer;
			}
		}

		return new long[count];
	}

	/// <summary>The critical solve itself, without the memo.</summary>
	private static double SolveCriticalTemperature(CubicEoS eos, Mixture feed)
	{
		try
		{
			CriticalPointResult critical = new HeidemannKhalilCriticalPointSolver()
				.Calculate(eos, feed);
			// An unconverged or non-finite result becomes NaN, as does a listed exception.
			return critical.Converged && double.IsFinite(critical.Tc)
				? critical.Tc
				: double.NaN;
		}
		catch (Exception exception) when (
			exception is ArgumentException or
			InvalidOperationException or
			NotSupportedException or
			ArithmeticException or
			NonConvergenceException)
		{
			return double.NaN;
		}
	}

	/// <summary>Runs one Michelsen tangent-plane trial (vapour- or liquid-like) and classifies it stable, unstable, or trivial.</summary>
	private static TrialOutcome TrialStable(
		CubicEoS eos,
		double T,
		double P,
		double[] z,
		double[] lnPhiFeed,
		double[] wilson,
		double[] a,
		double[] b,
		FlashScratch scratch,
		bool vapour,
		double tolEquil,
		double tolTrivial,
		double tolSat,
		int maxIter)
	{
		int n = z.Length;
		// Kt is updated in place and both trials start from the same Wilson array, so each trial
		// works on its own copy.
		double[] Kt = (double[])wilson.Clone();

		// W and lnPhiT are shared scratch that the second trial overwrites. The outcome therefore
		// keeps Kt, never W.
		double[] W = scratch.Trial;
		double[] lnPhiT = scratch.LnPhi;

		double TPD = 1.0;
		double maxChange = double.PositiveInfinity;
		bool trivialEquilibrium = false;

		for (int iter = 0; iter < maxIter; iter++)
		{
			TPD = 0.0;

			for (int i = 0; i < n; i++)
			{
				double kClamped = Math.Max(Kt[i], 1e-30);
				// Trial-phase mole numbers of a vapour trial (Y = z K) or a liquid trial (X = z / K).
				W[i] = vapour ? z[i] * kClamped : z[i] / kClamped;
				TPD += W[i];
			}

			// The trial mole numbers sum to zero only when no feed fraction is positive. No trial
			// phase exists, so the result is stable.
			if (TPD <= 0.0)
			{
				return new TrialOutcome(true, TPD, Kt);
			}

			// Normalise the trial mole numbers into the trial composition.
			for (int i = 0; i < n; i++)
			{
				W[i] /= TPD;
			}

			MultiphaseSplit.FugacityForSlot(eos, T, P, W, a, b,
				vapour ? Mimebex.Engineering.Thermodynamics.Eos.Phase.Vapor : Mimebex.Engineering.Thermodynamics.Eos.Phase.Liquid, lnPhiT, scratch);

			maxChange = 0.0;
			double logChangeNorm2 = 0.0;

			// Successive substitution towards tangency: ln K ← ln φᶠ − ln φ(w) for a
			// vapour trial, ln φ(w) − ln φᶠ for a liquid one.
			for (int i = 0; i < n; i++)
			{
				double kClamped = Math.Max(Kt[i], 1e-30);
				// Clamping the exponent to ±500 keeps Exp finite, since e^500 is about 1.4e217. K
				// itself is then held in [1e-30, 1e30].
				double newK = Math.Exp(Math.Clamp(
					vapour
						? lnPhiFeed[i] - Math.Log(kClamped) - lnPhiT[i]
						: lnPhiT[i] - Math.Log(kClamped) - lnPhiFeed[i],
					-500.0,
					500.0));

				Kt[i] = Math.Clamp(Kt[i] * newK, 1e-30, 1e30);
				// The sum of squared (newK − 1) is the size of the correction step. It reaches
				// zero when substitution stops changing K.
				maxChange += (newK - 1.0) * (newK - 1.0);
				double e = Math.Log(Kt[i]);
				logChangeNorm2 += e * e;
			}

			// Σ(ln K)² near zero means every K is close to 1, so the trial composition is the feed
			// itself. Against a tolTrivial of 1e-10, this needs every |ln K| below 1e-5.
			trivialEquilibrium = logChangeNorm2 < tolTrivial;

			if (trivialEquilibrium || maxChange < tolEquil)
			{
				break;
			}
		}

		// No iteration ran: nothing was tested.
		if (double.IsPositiveInfinity(maxChange))
		{
			return new TrialOutcome(true, TPD, Kt);
		}

		// The tangent plane distance Σ wᵢ(ln wᵢ + ln φᵢ(w) − ln zᵢ − ln φᵢᶠ).
		double sumYlnY = 0.0;

		for (int i = 0; i < n; i++)
		{
			if (W[i] > 0.0)
			{
				double s = Math.Log(W[i]) + lnPhiT[i] - Math.Log(Math.Max(z[i], 1e-300)) - lnPhiFeed[i];

				// A non-finite term ends the trial as stable rather than letting NaN decide the
				// sign.
				if (!double.IsFinite(s))
				{
					return new TrialOutcome(true, TPD, Kt);
				}

				sumYlnY += W[i] * s;
			}
		}

		// Trivial convergence counts as stable whatever the sum, because the trial has collapsed
		// onto the feed. Otherwise the tangent plane distance must fall below −max(tolSat, 2e-10)
		// to call the feed unstable, so a tolSat under 2e-10 has no effect.
		bool stable = trivialEquilibrium || sumYlnY >= -Math.Max(tolSat, NudgedTrialTpd);
		return new TrialOutcome(stable, TPD, Kt);
	}

	/// <summary>The outcome of a Michelsen trial-phase test.</summary>
	/// <param name="Stable">Whether the mixture passed this trial.</param>
	/// <param name="TrialSum">The trial sum Σ Yᵢ of non-normalised second-phase mole numbers.</param>
	/// <param name="K">The trial phase's K-values, retained for unstable trials.</param>
	private readonly record struct TrialOutcome(bool Stable, double TrialSum, double[] K);

	/// <summary>The feed's critical temperatures: the arrival on the critical surface and the grid-cell representative's.</summary>
	private sealed record CriticalTemperatures(Lazy<double> FirstArrival, Lazy<double> Representative);

	/// <summary>One feed-composition key of quantised mole-fraction bits, compared and hashed element by element.</summary>
	/// <remarks>
	/// Only the first <c>count</c> entries of the bits are part of the key, so a
	/// longer rented buffer can serve as a probe.
	/// </remarks>
	internal readonly struct CriticalCompositionKey : IEquatable<CriticalCompositionKey>
	{
		private readonly long[] _bits;
		private readonly int _count;

		internal CriticalCompositionKey(long[] bits, int count)
		{
			_bits = bits;
			_count = count;
		}

		public bool Equals(CriticalCompositionKey other)
		{
			// Keys of different length never match, even when their leading bits agree.
			if (_count != other._count)
			{
				return false;
			}

			for (int i = 0; i < _count; i++)
			{
				if (_bits[i] != other._bits[i])
				{
					return false;
				}
			}

			return true;
		}

		public override bool Equals(object? obj)
		{
			return obj is CriticalCompositionKey key && Equals(key);
		}

		public override int GetHashCode()
		{
			HashCode hash = new();

			// Only the first _count entries are hashed, matching Equals.
			for (int i = 0; i < _count; i++)
			{
				hash.Add(_bits[i]);
			}

			return hash.ToHashCode();
		}
	}
}
