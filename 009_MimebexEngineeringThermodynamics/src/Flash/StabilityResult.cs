namespace Mimebex.Engineering.Thermodynamics.Flash;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

/// <summary>
/// One trial K-vector from the Michelsen stability analysis.
/// </summary>
public readonly struct StabilityResult : System.IEquatable<StabilityResult>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="StabilityResult"/> struct.
    /// </summary>
    /// <param name="IsStable">Whether the feed composition is considered stable (single-phase).</param>
    /// <param name="IsVaporLike">Whether the feed looks more like a vapor or liquid composition.</param>
    /// <param name="FeedZ">The Michelsen tangent-plane distance for the feed (min over both trial sets).</param>
    public StabilityResult(bool IsStable, bool IsVaporLike, double FeedZ) {
        this.IsStable = IsStable;
        this.IsVaporLike = IsVaporLike;
        this.FeedZ = FeedZ;
    }

    /// <summary>
    /// Whether the feed composition is considered stable (single-phase).
    /// </summary>
    public bool IsStable { get; init; }
    /// <summary>
    /// Whether the feed looks more like a vapor or liquid composition.
    /// </summary>
    public bool IsVaporLike { get; init; }
    /// <summary>
    /// The Michelsen tangent-plane distance for the feed (min over both trial sets).
    /// </summary>
    public double FeedZ { get; init; }

    /// <summary>
    /// Stays null when the init accessor is never run, including for a default(StabilityResult), so
    /// read it only through TrialKValues.
    /// </summary>
    private readonly IReadOnlyList<double[]>? _trialKValues;

    /// <summary>
    /// Residual Gibbs energy (J/mol) of the feed.
    /// </summary>
    internal double FeedResidualGibbs { get; init; }

    /// <summary>
    /// K-vectors from the vapor-like and liquid-like trial feeds.
    /// </summary>
    /// <remarks>
    /// Not a positional parameter on purpose: a materialized trial K-vector is
    /// routinely <c>null</c> (e.g. when stability analysis is skipped, see
    /// <see cref="StabilityAnalysis.Analyze"/>), and an empty read-only set is
    /// already this property's meaningful zero.
    /// </remarks>
    public IReadOnlyList<double[]> TrialKValues
    {
        // Never returns null: an unset or default instance reports an empty list, so callers can
        // take Count or enumerate without a null check.
        get => _trialKValues ?? System.Array.Empty<double[]>();
        init => _trialKValues = value;
    }

    /// <summary>
    /// Trial K-vectors compare element by element, not by array reference. FeedResidualGibbs takes
    /// no part in equality.
    /// </summary>
    public bool Equals(StabilityResult other) =>
        IsStable == other.IsStable && IsVaporLike == other.IsVaporLike &&
        FeedZ.Equals(other.FeedZ) && TrialKValues.Count == other.TrialKValues.Count &&
        TrialKValues.Zip(other.TrialKValues).All(p =>
            p.First.AsSpan().SequenceEqual(p.Second));

    /// <summary>
    /// Hashes only the count of trial vectors, not their contents. Values equal under Equals
    /// therefore always hash alike, even though their arrays are distinct instances.
    /// </summary>
    public override int GetHashCode() => System.HashCode.Combine(IsStable, IsVaporLike, FeedZ, TrialKValues.Count);

    public override string ToString()
    {
        var sb = new System.Text.StringBuilder();
        sb.Append(nameof(StabilityResult));
        sb.Append(" { ");
        if (PrintMembers(sb))
        {
            sb.Append(' ');
        }

        sb.Append('}');
        return sb.ToString();
    }

    /// <summary>
    /// Returns true so ToString adds the space before the closing brace. TrialKValues prints
    /// through the list's own ToString, not its elements.
    /// </summary>
    bool PrintMembers(StringBuilder builder)
    {
        builder.Append($"{nameof(IsStable)} = {IsStable.ToString()}");
        builder.Append($", {nameof(IsVaporLike)} = {IsVaporLike.ToString()}");
        builder.Append($", {nameof(FeedZ)} = {FeedZ.ToString()}");
        builder.Append($", {nameof(TrialKValues)} = {TrialKValues.ToString()}");
        return true;
    }

    public static bool operator ==(StabilityResult left, StabilityResult right) => left.Equals(right);

    public static bool operator !=(StabilityResult left, StabilityResult right) => !(left == right);

    public override bool Equals(object? obj) => obj is StabilityResult other && Equals(other);

    public void Deconstruct(out bool IsStable, out bool IsVaporLike, out double FeedZ)
    {
        IsStable = this.IsStable;
        IsVaporLike = this.IsVaporLike;
        FeedZ = this.FeedZ;
    }
}
