namespace Mimebex.Engineering.Process.UnitOps;

/// <summary>
/// The component mass balances of a tray column. Each component's balances form one
/// tridiagonal system over the stages, solved for the liquid compositions; the vapour
/// compositions then follow from the K-values.
/// </summary>
internal static class ColumnMesh
{
    /// <summary>
    /// The smallest magnitude a Thomas pivot may have. A smaller pivot keeps its sign and takes
    /// this size.
    /// </summary>
    private const double Singular = 1e-30;
    private const double NoPivot = 1e-12;

    internal static void Solve(ColumnWorkspace w)
    {
        int stages = w.N;
        int components = w.C;
        ColumnMesh.Scratch scratch = w.Mesh;

        double[][] stripping = scratch.Stripping;

        for (int stage = 0; stage < stages; stage++)
        {
            // The liquid floor keeps the stripping factor finite after FloorLiquid clips a stage
            // to zero. Example: 100 mol/s of feed gives a floor of 1e-10 mol/s.
            double liquid = Math.Max(w.L[stage], NoPivot * w.TotalFeed);
            for (int i = 0; i < components; i++)
                stripping[stage][i] = w.KValue(stage, i) * w.V[stage] / liquid;
        }

        // One tridiagonal system per component: the diagonal carries the stripping factor of
        // the stage, the upper band that of the stage below, the lower band the liquid from
        // the stage above.
        int first = scratch.First;
        // A total condenser takes the condenser row out of the system, leaving one row fewer than
        // there are stages.
        int count = scratch.Count;
        double[] lower = scratch.Lower, diag = scratch.Diag, upper = scratch.Upper, rhs = scratch.Rhs;
        double[] liquidOut = scratch.Liquid;

        for (int j = 0; j < components; j++)
        {
            for (int k = 0; k < count; k++)
            {
                int stage = first + k;
                // Row for stage n: l(n-1) - (1 + S(n)) l(n) + S(n+1) l(n+1) = -f(n). The unknowns
                // are liquid component flows, not fractions.
                diag[k] = -(1d + stripping[stage][j]);
                rhs[k] = -w.Feed[stage][j];

                lower[k] = k > 0 ? 1 : 0;
                upper[k] = stage < stages - 1 ? stripping[stage + 1][j] : 0d;
            }

            // With a total condenser the first row is the top tray, whose vapour is split
            // between reflux and distillate.
            if (w.Total)
            {
                double overhead = w.L[0] + w.D;
                // Only D/(L0 + D) of the top tray's vapour leaves the system; the rest comes back
                // as reflux. With R = 2 that is a third. With no overhead, the full stripping
                // factor stays.
                double toTray2 = overhead > 0d ? w.D / overhead : 1d;
                diag[0] = -(1d + stripping[1][j] * toTray2);
                double distillate = overhead > 0d ? w.L[0] / overhead : 0d;
                // The reflux share, L0/(L0 + D), of the condenser feed returns to the top tray.
                rhs[0] -= distillate * w.Feed[0][j];
            }

            Thomas(scratch, count);

            for (int k = 0; k < count; k++)
                w.X[first + k][j] = liquidOut[k];
        }

        // The condenser row is not in the system; it is filled by CondenserComposition afterwards.
        for (int n = first; n < stages; n++)
        {
            double total = 0d;
            double negativeFraction = 0d;

            for (int j = 0; j < components; j++)
            {
                if (w.X[n][j] < 0d) negativeFraction += w.X[n][j];
                total += w.X[n][j];
            }

            double liquid = Math.Max(w.L[n], NoPivot * w.TotalFeed);
            // The summed component flows over L. This is 1 when the mesh agrees with the flow
            // pass.
            w.LiquidRatio[n] = total / liquid;
            w.NegativeFraction[n] = negativeFraction / liquid;

            // The renormalisation keeps the composition a probability vector.
            Normalise(w.X[n], components);
        }

        // Must run after stage 1 is normalised, because it reads X[1].
        if (w.Total) CondenserComposition(w);

        for (int stage = 0; stage < stages; stage++)
        {
            // The condenser's vapour is copied from stage 1 below.
            if (w.Total && stage == 0) continue;

            double sum = 0d;
            for (int i = 0; i < components; i++)
            {
                double vapour = w.KValue(stage, i) * w.X[stage][i];
                w.Y[stage][i] = vapour;
                sum += vapour;
            }
            // A zero sum leaves the raw K*x values in place.
            if (sum > 0d)
                for (int i = 0; i < components; i++) w.Y[stage][i] /= sum;
        }

        if (w.Total)
            for (int i = 0; i < components; i++)
                w.Y[0][i] = w.Y[1][i];
    }

    private static void CondenserComposition(ColumnWorkspace w)
    {
        // The overhead vapour is floored at zero.
        double overhead = Math.Max(w.V[1], 0d);
        double topFeed = w.FeedMoles[0];
        double stageTotal = overhead + topFeed;
        // A NaN total also stops here, leaving X[0] as it was.
        if (!(stageTotal > 0d)) return;

        // The condenser's liquid is the overhead vapour, in equilibrium with the top tray,
        // mixed with the feed to the condenser.
        double sum = 0d;
        double[] fraction = w.Mesh.Condenser;
        for (int i = 0; i < w.C; i++) { fraction[i] = w.KValue(1, i) * w.X[1][i]; sum += fraction[i]; }
        if (sum > 0d) for (int i = 0; i < w.C; i++) fraction[i] /= sum;

        for (int i = 0; i < w.C; i++)
            w.X[0][i] = (overhead * fraction[i] + w.Feed[0][i]) / stageTotal;
        Normalise(w.X[0], w.C);
    }

    /// <summary>
    /// Clips stragglers at zero and divides by what is left; a row with nothing left becomes
    /// uniform.
    /// </summary>
    private static void Normalise(double[] row, int count)
    {
        double total = 0d;
        for (int j = 0; j < count; j++)
        {
            if (row[j] < 0d) row[j] = 0d;
            total += row[j];
        }

        if (!(total > 0d))
        {
            // For example, four components each become 0.25.
            double uniform = 1d / count;
            for (int j = 0; j < count; j++) row[j] = uniform;
            return;
        }

        for (int j = 0; j < count; j++) row[j] /= total;
    }

    /// <summary>
    /// Solves the tridiagonal system held in the scratch by the Thomas algorithm, leaving the
    /// result in its liquid array. A pivot too close to zero is held at the singular floor.
    /// </summary>
    private static void Thomas(ColumnMesh.Scratch scratch, int count)
    {
        double[] lower = scratch.Lower, diag = scratch.Diag, upper = scratch.Upper, rhs = scratch.Rhs,
            prime = scratch.Prime, share = scratch.Share;
        int stages = count;

        // Forward sweep.
        prime[0] = upper[0] / diag[0];
        share[0] = rhs[0] / diag[0];
        for (int n = 1; n < stages; n++)
        {
            double pivot = diag[n] - lower[n] * prime[n - 1];
            // The pivot keeps its sign and is held at a magnitude of at least Singular.
            if (Math.Abs(pivot) < Singular) pivot = pivot < 0d ? -Singular : Singular;
            // The last row has no upper band, so its prime is zero.
            prime[n] = n == stages - 1 ? 0d : upper[n] / pivot;
            share[n] = (rhs[n] - lower[n] * share[n - 1]) / pivot;
        }

        var liquid = scratch.Liquid;
        liquid[stages - 1] = share[stages - 1];
        for (int n = stages - 2; n >= 0; n--)
            liquid[n] = share[n] - prime[n] * liquid[n + 1];
    }

    internal sealed class Scratch
    {
        internal int Count { get; }
        internal int First { get; }

        internal Scratch(int stages, int components, bool total)
        {
            // With a total condenser, row 0 of the system is stage 1.
            First = total ? 1 : 0;
            Count = stages - First;
            Stripping = new double[stages][];
            for (int n = 0; n < stages; n++) Stripping[n] = new double[components];
            Lower = new double[Count];
            Diag = new double[Count];
            Upper = new double[Count];
            Rhs = new double[Count];
            Prime = new double[Count];
            Share = new double[Count];
            Liquid = new double[Count];
            Condenser = new double[components];
        }

        internal double[][] Stripping { get; }
        internal double[] Lower { get; }
        internal double[] Diag { get; }
        internal double[] Upper { get; }
        internal double[] Rhs { get; }
        internal double[] Prime { get; }
        internal double[] Share { get; }
        internal double[] Liquid { get; }
        internal double[] Condenser { get; }
    }
}
