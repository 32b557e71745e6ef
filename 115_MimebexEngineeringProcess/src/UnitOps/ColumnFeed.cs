namespace Mimebex.Engineering.Process.UnitOps;

/// <summary>
/// Where a feed joins the column: the feed port and the stage it enters on.
/// </summary>
public sealed record ColumnFeed
{
    public ColumnFeed(string port, int stage)
    {
        // Both checks run before either property is set, so a rejected feed never leaves a
        // half-built record.
        if (string.IsNullOrWhiteSpace(port))
            throw new ArgumentException("A column feed needs a port name.", nameof(port));
        if (stage < 1)
            throw new ArgumentOutOfRangeException(nameof(stage), stage, "A feed stage starts at 1.");

        Port = port;
        Stage = stage;
    }

    /// <summary>The feed port on the block this record belongs to.</summary>
    public string Port { get; }

    /// <summary>The stage the feed joins, counted from 1.</summary>
    public int Stage { get; }
}
