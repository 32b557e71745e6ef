using Mimebex.Engineering.Thermodynamics.Models;

namespace Mimebex.Engineering.Process.UnitOps;

/// <summary>
/// The flow pass of one column evaluation, and the enthalpy arithmetic it runs on.
/// </summary>
internal static class ColumnFlows
{
    /// <summary>
    /// The vapour floor scales with the feed: 100 mol/s of feed gives a floor of 1e-6 mol/s. A
    /// positive vapour keeps the stripping factors and the boilup ratio defined.
    /// </summary>
    private const double TotalFeedFloor = 1e-08;
    /// <summary>
    /// Relative to the total feed. A product at or below 1e-10 of the feed counts as no product.
    /// </summary>
    private const double SplitFloor = 1e-10;

    /// <summary>
    /// Works the specifications through to flows and the two duties. Does not touch the
    /// tray compositions.
    /// </summary>
    internal static void Apply(ColumnWorkspace w)
    {
        // The split goes first because every march reads D and B.
        FixSplit(w);

        if (w.N == 1) Single(w);
        else if (w.NoCondenser) MarchStripper(w);
        else MarchColumn(w);

        Finish(w);
    }

    /// <summary>
    /// Recomputes the duties from the current flows and checks their signs.
    /// </summary>
    internal static void Finish(ColumnWorkspace w)
    {
        Duties(w);
        Guard(w);
    }

    /// <summary>
    /// Fixes the product split from the specifications and rejects a split that puts a
    /// product outside the feed.
    /// </summary>
    private static void FixSplit(ColumnWorkspace w)
    {
        // Precedence: a distillate spec wins over a bottoms spec, and both win over the
        // reflux-and-boilup derivation. If none applies, D keeps the value already in the
        // workspace.
        if (w.RefluxKnown) w.R = w.RefluxSpec;
        if (w.DistillateKnown) w.D = w.DistillateSpec;
        else if (w.BottomsKnown) w.D = w.TotalFeed - w.BottomsSpec;
        else if (w.RefluxKnown && w.BoilupKnown && !w.NoCondenser)
        {
            // Reflux and boilup with no product rate: the split follows from the enthalpy
            // balances.
            double dSplit = BoilupSplit(w);
            // The derived split is used only when it lies strictly inside the feed. Otherwise D
            // stays as it was, and the check below decides.
            if (dSplit > SplitFloor * w.TotalFeed && dSplit < (1d - 1e-10) * w.TotalFeed)
                w.D = dSplit;
        }
        w.B = w.TotalFeed - w.D;

        // Written with negations so that a NaN rate also fails and is rejected.
        if (!(w.D > SplitFloor * w.TotalFeed) || !(w.B > SplitFloor * w.TotalFeed))
            throw new ColumnSolveException(w.Name, ColumnNotConvergedReason.SpecInfeasible,
                $"{w.Name} asks for a product outside the feed ({w.TotalFeed:G6} mol/s).");
    }

    /// <summary>
    /// Where <c>D</c> sits when distillate and bottoms are not specified.
    /// </summary>
    private static double BoilupSplit(ColumnWorkspace w)
    {
        // Every stage's vapour is carried as chord + radius * D. The start matches the condenser
        // balance, where reflux R*D plus distillate gives a coefficient of R + 1.
        double radius = w.R + 1d;
        double chord = -w.FeedMoles[0];

        for (int stage = 1; stage <= w.N - 2; stage++)
        {
            double hBelow = w.LiquidEnthalpy(stage);
            double hAbove = w.LiquidEnthalpy(stage - 1);
            double hVapour = w.VaporEnthalpy(stage);
            double latent = Latent(w, stage + 1, stage);

            chord = ((w.TotalFeed - w.FeedBelow(stage)) * hBelow
                   - (w.TotalFeed - w.FeedBelow(stage - 1)) * hAbove
                   - w.FeedEnthalpyFlow(stage)
                   + chord * (hVapour - hAbove)) / latent;
            // Each step applies the StepDown balance to both parts: the D terms go into radius and
            // the rest into chord.
            radius = (-hBelow + hAbove + radius * (hVapour - hAbove)) / latent;
        }

        // The bottom vapour must equal BoilupSpec * B = BoilupSpec * (TotalFeed - D). Solving
        // chord + radius*D for that gives D. Example: R = 2, two stages, no top feed, BoilupSpec
        // 1, feed 100 gives D = 100 / 4 = 25 and vapour 75 = 1 * 75.
        double boilup = w.BoilupSpec * w.TotalFeed;
        return (boilup - chord) / (radius + w.BoilupSpec);
    }

    private static void Single(ColumnWorkspace w)
    {
        w.V[0] = w.D;        // the top one is the vapour, as on the staged path
        w.L[0] = w.B;
    }

    /// <summary>Condenser, rectifying, feed, stripping, reboiler.</summary>
    private static void MarchColumn(ColumnWorkspace w)
    {
        // The condenser balance: reflux from the distillate rate.
        w.L[0] = w.R * w.D;
        w.V[0] = w.Total ? 0d : w.D;      // a total condenser has no vapour product
        w.V[1] = w.L[0] - w.B + w.FeedBelow(0);
        FloorVapour(w, 1);

        // Top to bottom, because each step reads the V[stage] the previous step wrote.
        for (int stage = 1; stage <= w.N - 2; stage++)
            StepDown(w, stage);

        w.L[w.N - 1] = w.B;
    }

    /// <summary>No condenser: top feed tray, stripping, reboiler.</summary>
    private static void MarchStripper(ColumnWorkspace w)
    {
        w.V[0] = w.D;

        double feed = w.FeedBelow(0);
        // The net liquid passing down below the top stage. It is negative when the top feed
        // exceeds the bottoms.
        double carried = w.B - feed;

        double latent = Latent(w, 1, 0);
        w.V[1] = (carried * w.LiquidEnthalpy(0) + w.V[0] * w.VaporEnthalpy(0)
                  - w.FeedEnthalpyFlow(0)) / latent;
        FloorVapour(w, 1);
        w.L[0] = w.V[1] + carried;
        FloorLiquid(w, 0);

        for (int stage = 1; stage <= w.N - 2; stage++)
            StepDown(w, stage);

        w.L[w.N - 1] = w.B;
    }

    private static void StepDown(ColumnWorkspace w, int stage)
    {
        int above = stage + 1;
        // The liquid leaving a stage equals the vapour coming up from the stage below plus this
        // net downward flow.
        double carried = w.B - w.FeedBelow(stage);
        double carriedAbove = w.B - w.FeedBelow(stage - 1);

        double latent = Latent(w, above, stage);
        double balance = carried * w.LiquidEnthalpy(stage)
                         - carriedAbove * w.LiquidEnthalpy(stage - 1)
                         - w.FeedEnthalpyFlow(stage)
                         + w.V[stage] * (w.VaporEnthalpy(stage) - w.LiquidEnthalpy(stage - 1));
        w.V[above] = balance / latent;
        FloorVapour(w, above);

        w.L[stage] = w.V[above] + carried;
        // Liquid is clipped at zero, while vapour is held at a positive floor.
        FloorLiquid(w, stage);
    }

    /// <summary>
    /// Q_R enters with the boilup, Q_C leaves with the reflux.
    /// </summary>
    private static void Duties(ColumnWorkspace w)
    {
        int last = w.N - 1;
        // A single stage has no liquid arriving from above.
        double liquidAbove = last == 0 ? 0d : w.L[last - 1] * w.LiquidEnthalpy(last - 1);
        w.Qr = w.V[last] * w.VaporEnthalpy(last) + w.B * w.LiquidEnthalpy(last)
             - liquidAbove - w.FeedEnthalpyFlow(last);

        if (w.NoCondenser)
        {
            w.Qc = 0d;
            return;
        }

        // With a total condenser, reflux and distillate both leave at the liquid enthalpy of the
        // condenser.
        if (w.Total)
            w.Qc = w.V[1] * w.VaporEnthalpy(1) + w.FeedEnthalpyFlow(0)
                   - (w.L[0] + w.D) * w.LiquidEnthalpy(0);
        else
            w.Qc = w.V[1] * w.VaporEnthalpy(1) + w.FeedEnthalpyFlow(0)
                   - w.L[0] * w.LiquidEnthalpy(0) - w.V[0] * w.VaporEnthalpy(0);
    }

    private static void Guard(ColumnWorkspace w)
    {
        // Only equipment that is present is checked: a column without a condenser, or without a
        // reboiler, skips that duty's sign test.
        if ((!w.NoReboiler && w.Qr <= 0d) || (!w.NoCondenser && w.Qc <= 0d))
            throw new ColumnSolveException(w.Name, ColumnNotConvergedReason.SpecInfeasible,
                $"{w.Name} enthalpy balance needs the condenser to add heat or the reboiler to remove it. " +
                $"Condenser {w.Qc:G6} W, reboiler {w.Qr:G6} W.");

        // After FixSplit, B is above the split floor, so the ratio is taken over a positive rate.
        w.Boilup = w.V[w.N - 1] / w.B;
    }

    private static void FloorVapour(ColumnWorkspace w, int stage)
    {
        double floor = TotalFeedFloor * w.TotalFeed;
        if (w.V[stage] < floor)
            w.V[stage] = floor;
    }

    private static void FloorLiquid(ColumnWorkspace w, int stage)
    {
        if (w.L[stage] < 0d)
            w.L[stage] = 0d;
    }

    /// <summary>
    /// The latent heat the vapour from one stage hands to the liquid on the next, floored at a
    /// hundred joules per mole. The enthalpy balances divide by it.
    /// </summary>
    private static double Latent(ColumnWorkspace w, int vaporStage, int liquidStage)
    {
        double latent = w.VaporEnthalpy(vaporStage) - w.LiquidEnthalpy(liquidStage);
        // The floor stops the balances from blowing up, or flipping sign, when the two enthalpies
        // come close or cross.
        return latent < 100d ? 100d : latent;
    }
}
