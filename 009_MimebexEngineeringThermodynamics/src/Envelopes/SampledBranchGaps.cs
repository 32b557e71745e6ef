using System.Runtime.CompilerServices;
using Mimebex.Engineering.Thermodynamics.Flash;

namespace Mimebex.Engineering.Thermodynamics.Envelopes;

/// <summary>
/// The sampling record behind <see cref="PhaseEnvelopeResult.BubbleStatus"/> and
/// <see cref="PhaseEnvelopeResult.DewStatus"/> for the two sweep-based calculators
/// (<see cref="TemperatureSweepEnvelopeCalculator"/> and <see cref="RoundGridEnvelopeCalculator"/>).
/// </summary>
/// <remarks>
/// Both calculators sample the curve at a fixed number of temperatures and drop a sample whenever the
/// evaluation or a continuity guard fails there. Recording what was dropped is the only way a caller can
/// tell a complete curve from one that quietly stops short. Recorded jumps between branches are reported
/// alongside.
/// </remarks>
internal sealed class SampledBranchGaps
{
    /// <summary>Reason: the branch was evaluated at the temperature but the evaluation did not converge.</summary>
    internal const string NotConverged = "not converged";

    /// <summary>Reason: the evaluation converged but the point lies outside the continuity band.</summary>
    internal const string OutsideContinuityBand = "outside the continuity band";

    /// <summary>
    /// Keyed by exact temperature; the first cause recorded for a temperature wins.
    /// </summary>
    private readonly Dictionary<double, string> _failed = new();
    private readonly List<(double, double)> _jumps = new();

    /// <summary>
    /// Records a temperature at which the named branch could not be evaluated, with the reason.
    /// </summary>
    internal void Add(double T, string cause)
    {
        // A repeated temperature keeps its original cause.
        _failed.TryAdd(T, cause);
    }

    /// <summary>
    /// Records a bubble-point step implausibly large in itself: the curve jumped between its branches
    /// rather than along one of them, and the points below the step are on the metastable branch.
    /// </summary>
    internal void AddJump(double from, double to) => _jumps.Add((from, to));

    /// <summary>
    /// The status and reason for one branch: the number of failed temperatures that have no point, the
    /// lowest of them with its cause, and any recorded jumps.
    /// </summary>
    internal BranchReport Report(string branch, int sampled, Func<double, bool> hasPoint)
    {
        int dropped = 0;
        double first = double.PositiveInfinity;
        string cause = string.Empty;
        foreach ((double T, string reason) in _failed)
        {
            // A temperature that still has a point is not counted as dropped.
            if (hasPoint(T))
                continue;

            dropped++;
            // Dictionary order is not sorted, so the lowest temperature is found by comparison.
            if (T < first)
            {
                first = T;
                cause = reason;
            }
        }

        // Jumps are reported even when nothing was dropped. In that case they make up the whole
        // reason.
        string jump = string.Join(" ", _jumps.Select(j =>
            FormattableString.Invariant(
                $"{branch} branch jumps from {j.Item1:F2} K to {j.Item2:F2} K: the points below lie inside a two-phase region, on a metastable branch.")));

        if (dropped == 0)
            return new BranchReport(EnvelopeBranchStatus.Sampled, jump);

        // The total is the sampled plus dropped count; for example, 40 points and 3 failures read
        // "3 of 43". Invariant culture keeps the decimal point fixed.
        string message = FormattableString.Invariant(
            $"{branch} branch {EnvelopeBranchStatus.SampledWithGaps}: {dropped} of {sampled + dropped} temperatures failed; first at {first:F2} K: {cause}.");
        return new BranchReport(
            EnvelopeBranchStatus.SampledWithGaps, jump.Length > 0 ? message + " " + jump : message);
    }

    /// <summary>
    /// Stamps the two branch reports onto a computed envelope; non-empty reasons joined with a space.
    /// </summary>
    internal static PhaseEnvelopeResult Annotate(PhaseEnvelopeResult result, BranchReport bubble, BranchReport dew)
    {
        return result with
        {
            BubbleStatus = bubble.Status,
            DewStatus = dew.Status,
            // Empty reasons are left out, so no stray spaces appear.
            Reason = string.Join(" ", new[] { bubble.Reason, dew.Reason }.Where(reason => reason.Length > 0)),
        };
    }

    /// <summary>
    /// The first line of a caught exception's message, without a trailing period, or the exception's type
    /// name when that line is empty.
    /// </summary>
    internal static string Cause(Exception ex)
    {
        // Only the first line is kept, and its trailing period is removed so the report's own
        // closing period is not doubled. Trim also removes a '\r' left by the split.
        string head = ex.Message.Split('\n')[0].Trim().TrimEnd('.');
        return head.Length > 0 ? head : ex.GetType().Name;
    }

    /// <summary>
    /// Outcome of one branch: its status and the diagnostic carried in
    /// <see cref="PhaseEnvelopeResult.Reason"/> — empty when the branch is sampled without gaps or jumps.
    /// </summary>
    internal readonly record struct BranchReport(EnvelopeBranchStatus Status, string Reason);
}
