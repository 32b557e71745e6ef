namespace Mimebex.Engineering.MBE.DriveIndices;

/// <summary>
/// One value for each energy source named in the drive-index breakdown.
/// </summary>
public enum DriveMechanism
{
    /// <summary>Oil expansion and solution gas drive</summary>
    Depletion,

    /// <summary>Free gas cap expansion</summary>
    GasCap,

    /// <summary>Water drive</summary>
    Water,

    /// <summary>Rock and connate water compressibility</summary>
    Compressibility,
}
