namespace Mimebex.Engineering.Process.Flowsheet;

/// <summary>One flagged link offered to the tear selector.</summary>
/// <remarks>
/// A candidate carries the sizes the cost should see and the user's preference for the
/// link. Graph indexes identify the nodes inside one selection; <see cref="Key"/> is
/// storage identity.
/// </remarks>
public sealed class TearCandidate
{
    /// <summary>
    /// Node indexes are checked only for sign here, and From may equal To.
    /// </summary>
    public TearCandidate(
        int from, int to, TearPreference preference,
        int componentCount, double flow, string key, bool seedKnown = false)
    {
        if (from < 0)
        {
            throw new ArgumentOutOfRangeException(
                nameof(from), from, "A node index cannot be negative.");
        }
        if (to < 0)
        {
            throw new ArgumentOutOfRangeException(
                nameof(to), to, "A node index cannot be negative.");
        }
        // Enum.IsDefined refuses an integer cast to TearPreference that names no member.
        if (!Enum.IsDefined(preference))
        {
            throw new ArgumentOutOfRangeException(
                nameof(preference), preference, "Automatic, tear, or never tear.");
        }
        if (componentCount < 0)
        {
            throw new ArgumentOutOfRangeException(
                nameof(componentCount), componentCount, "A component count cannot be negative.");
        }
        // NaN fails every comparison, so it needs its own test. Positive infinity passes and
        // stands for an unknown flow.
        if (double.IsNaN(flow) || flow < 0)
        {
            throw new ArgumentOutOfRangeException(
                nameof(flow), flow, "Flow must be non-negative, or positive infinity when it is unknown.");
        }
        // An empty or whitespace-only key is refused along with null.
        if (string.IsNullOrWhiteSpace(key))
        {
            throw new ArgumentException("A tear candidate needs a stable key.", nameof(key));
        }
        From = from;
        To = to;
        Preference = preference;
        ComponentCount = componentCount;
        Flow = flow;
        Key = key;
        SeedKnown = seedKnown;
    }

    public int From { get; }
    public int To { get; }
    public TearPreference Preference { get; }
    public int ComponentCount { get; }
    public double Flow { get; }
    public string Key { get; }
    public bool SeedKnown { get; }
}
