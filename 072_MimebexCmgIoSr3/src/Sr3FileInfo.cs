namespace Mimebex.Cmg.Io.Sr3;

/// <summary>
/// Identity and provenance of one SR3 file: which simulator produced it, and
/// what the file declares itself to be.
/// </summary>
public readonly record struct Sr3FileInfo(string SimulatorName, string SimulatorVersion, string Sr3Version, string Title)
{
}
