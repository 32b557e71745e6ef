using Mimebex.Engineering.Thermodynamics.Eos;

namespace Mimebex.Engineering.Thermodynamics.Flash;

/// <summary>
/// Per-thread work arrays for <see cref="FlashEngine"/>.
/// <para>
/// Each thread keeps one instance sized by component count and phase capacity; a
/// re-entrant flash that finds it in use takes a fresh one.
/// </para>
/// </summary>
internal sealed class FlashScratch
{
    /// <summary>
    /// Each thread sees its own field, and the field starts null on every thread. Take creates the
    /// instance lazily.
    /// </summary>
    [ThreadStatic]
    static FlashScratch? t_scratch;

    internal double[] A { get; }
    internal double[] B { get; }

    internal double[] PhiSlot { get; }
    internal double[] PhiOther { get; }
    internal double[] LnSlot { get; }
    internal double[] LnOther { get; }

    internal double[] PhiL { get; }
    internal double[] PhiV { get; }
    internal double[] LnL { get; }
    internal double[] LnV { get; }

    internal double[] LnPhi { get; }
    internal double[] LnPhaseL { get; }
    internal double[] LnPhaseV { get; }

    internal double[] Trial { get; }
    internal double[] Composition { get; }
    internal double[] W { get; }
    internal double[] Next { get; }
    internal double[] Y { get; }
    internal double[] LnY { get; }
    internal double[] StepA { get; }
    internal double[] StepB { get; }
    internal double[] LiquidComposition { get; }
    internal double[] VaporComposition { get; }
    internal double[] Kold { get; }

    internal double[] ReportedPhiL { get; }
    internal double[] ReportedPhiV { get; }
    internal double[] ReportedLiquid { get; }
    internal double[] ReportedVapour { get; }
    internal Eos.Phase? ReportedLiquidRoot { get; set; }
    internal Eos.Phase? ReportedVapourRoot { get; set; }
    internal bool HasReportedFugacity { get; set; }

    internal double[] PhaseStep { get; }

    internal double[] PhiFeed { get; }
    internal double[] LnFeedL { get; }
    internal double[] LnFeedV { get; }

    // Multiphase solver work vectors, sized for the phase capacity.
    internal double[] BetaG { get; private set; }
    internal double[,] BetaH { get; private set; }
    internal double[] BetaSum { get; }
    internal double[] BetaTrial { get; private set; }
    internal int[] BetaFree { get; private set; }
    internal double[] BetaScale { get; }
    internal double[][] BetaE { get; private set; }

    // Newton system work vectors, sized for the phase capacity.
    internal double[,] NewtonA { get; private set; }
    internal double[] NewtonR { get; private set; }
    internal double[] NewtonSol { get; private set; }
    internal double[] NewtonStep { get; private set; }

    internal int Components { get; }
    internal int PhaseCapacity { get; private set; }

    // Reentrancy guard: a flash that finds this scratch already in use takes a fresh one.
    internal bool InUse { get; set; }

    internal bool Repairing { get; set; }

    internal bool ReprojectActiveSet { get; set; }

    /// <summary>
    /// The per-component arrays are sized once and never resized. A different component count needs
    /// a new instance.
    /// </summary>
    internal FlashScratch(int components, int phases = 0)
    {
        Components = components;
        A = new double[components]; B = new double[components];
        PhiSlot = new double[components]; PhiOther = new double[components];
        LnSlot = new double[components]; LnOther = new double[components];
        PhiL = new double[components]; PhiV = new double[components];
        LnL = new double[components]; LnV = new double[components];
        LnPhi = new double[components]; LnPhaseL = new double[components]; LnPhaseV = new double[components];
        Trial = new double[components];
        Composition = new double[components]; W = new double[components]; Next = new double[components];
        Y = new double[components]; LnY = new double[components];
        StepA = new double[components]; StepB = new double[components];
        LiquidComposition = new double[components]; VaporComposition = new double[components]; Kold = new double[components];
        ReportedPhiL = new double[components]; ReportedPhiV = new double[components];
        ReportedLiquid = new double[components]; ReportedVapour = new double[components];
        PhaseStep = new double[components];
        PhiFeed = new double[components]; LnFeedL = new double[components]; LnFeedV = new double[components];
        BetaSum = new double[components]; BetaScale = new double[components];
        // PhaseCapacity starts at 0, so a request for 0 phases would return early from
        // EnsurePhaseCapacity and leave the Beta and Newton arrays unassigned. Raising the request
        // to at least 1 ensures they are always allocated.
        EnsurePhaseCapacity(Math.Max(phases, 1));
    }

    internal void EnsurePhaseCapacity(int phases)
    {
        // Capacity only grows, and old contents are not cleared. After a request for 4 phases, a
        // later request for 2 keeps the 4-slot arrays, so callers must loop over their own phase
        // count rather than the array lengths.
        if (phases <= PhaseCapacity)
            return;

        PhaseCapacity = phases;
        BetaG = new double[phases];
        BetaH = new double[phases, phases];
        BetaTrial = new double[phases];
        BetaFree = new int[phases];
        // Each row is a separate array of length Components.
        BetaE = Enumerable.Range(0, phases).Select(_ => new double[Components]).ToArray();

        NewtonA = new double[phases, phases];
        NewtonR = new double[phases];
        NewtonSol = new double[phases];
        NewtonStep = new double[phases];
    }

    /// <summary>
    /// Returns a scratch sized for the flash, or a fresh one when this thread's is already in
    /// use or out of capacity. The caller must <see cref="Release"/> it.
    /// </summary>
    internal static FlashScratch Take(int components, int phases = 0)
    {
        var scratch = t_scratch;
        // The new instance replaces the cached one for this thread. An outer flash that still
        // holds the old instance keeps its own reference.
        if (scratch is null || scratch.Components != components || scratch.PhaseCapacity < phases)
        {
            scratch = new FlashScratch(components, phases) { InUse = true };
            t_scratch = scratch;
            return scratch;
        }
        // A nested flash on the same thread gets an uncached instance, so the outer flash's arrays
        // are not overwritten. That instance is not stored and is simply dropped after Release.
        if (scratch.InUse)
            return new FlashScratch(components, phases) { InUse = true };

        // Marking it in use before returning is what makes a nested Take on this thread see it as
        // taken.
        scratch.InUse = true;
        return scratch;
    }

    /// <summary>
    /// Releases the scratch. The work vectors are reused as scratch, not caller-owned
    /// buffers: the caller must not retain them past this point.
    /// </summary>
    internal void Release() => InUse = false;
}
