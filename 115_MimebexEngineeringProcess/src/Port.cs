namespace Mimebex.Engineering.Process;

/// <summary>A named connection on a unit operation.</summary>
public sealed record Port
{
    /// <summary>The port's name.</summary>
    public string Name { get; }

    /// <summary>The kind of stream the port carries.</summary>
    public PortKind Kind { get; }

    /// <summary>How many streams the port accepts.</summary>
    public PortCount Count { get; }

    /// <summary>Describes a port.</summary>
    public Port(string name, PortKind kind, PortCount count)
    {
        // Whitespace-only names are rejected. Names are matched ordinally elsewhere, so "Feed" and
        // "feed" are different ports.
        if (string.IsNullOrWhiteSpace(name))
        {
            throw new ArgumentException("A port needs a name.", nameof(name));
        }

        // Integers cast to PortKind outside its declared members are rejected.
        if (!Enum.IsDefined(kind))
        {
            throw new ArgumentOutOfRangeException(nameof(kind), kind, "Material or energy.");
        }

        Name = name;
        Kind = kind;
        Count = count;
    }
}
