namespace Mimebex.Engineering.Process.Flowsheet;

/// <summary>A connection from one unit's outlet to another unit's inlet.</summary>
public sealed record FlowsheetEdge
{
    /// <summary>The name of the stream; the handle that tears and guesses use.</summary>
    public string Name { get; }

    /// <summary>The outlet the stream leaves.</summary>
    public PortAddress From { get; }

    /// <summary>The inlet the stream enters.</summary>
    public PortAddress To { get; }

    /// <summary>The tear-selection preference.</summary>
    public TearPreference Preference { get; }

    /// <summary>A connection from an outlet to an inlet.</summary>
    public FlowsheetEdge(string name, PortAddress from, PortAddress to, TearPreference preference = TearPreference.Automatic)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            throw new ArgumentException("An edge needs a name.", nameof(name));
        }

        ArgumentNullException.ThrowIfNull(from);
        ArgumentNullException.ThrowIfNull(to);
        // IsDefined rejects integer values cast to TearPreference that name no member.
        if (!Enum.IsDefined(preference))
        {
            throw new ArgumentOutOfRangeException(nameof(preference), preference, "Automatic, tear, or never tear.");
        }

        Name = name;
        From = from;
        To = to;
        Preference = preference;
    }

    /// <summary>The edge's name.</summary>
    public override string ToString() => Name;

    /// <summary>
    /// This goes through the constructor, so the name, port, and preference checks run again.
    /// </summary>
    internal FlowsheetEdge WithPreference(TearPreference preference) =>
        new(Name, From, To, preference);
}
