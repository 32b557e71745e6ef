using Mimebex.Eclipse.IO.Internal;

namespace Mimebex.Tests.EclipseIO;

/// <summary>
/// Writes a small ECLIPSE summary pair in the binary format (SMSPEC + UNSMRY) into a fresh temp
/// directory: TIME, FOPR, WBHP:PROD1, BPR block 63 of a 10x5x3 grid and an all-zero FGIR, three
/// report steps from 1 Jan 2020.
/// </summary>
public static class EclipseSummaryFiles
{
    public static readonly string[] Keywords = ["TIME", "FOPR", "WBHP", "BPR", "FGIR"];

    public static readonly float[][] Steps =
    [
        [31f, 100f, 250f, 240f, 0f],
        [59f, 200f, 245f, 235f, 0f],
        [90f, 300f, 240f, 230f, 0f],
    ];

    public static string NewDirectory()
    {
        var dir = Path.Combine(Path.GetTempPath(), "mimebex-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    /// <summary>Writes CASE.SMSPEC and CASE.UNSMRY; returns the spec path.</summary>
    public static string Write(string dir, string name = "CASE")
    {
        var spec = Path.Combine(dir, name + ".SMSPEC");
        using (var w = new BinaryDataWriter(spec))
        {
            w.WriteInteArray("DIMENS", [Keywords.Length, 10, 5, 3, 0, -1]);
            w.WriteCharArray("KEYWORDS", Keywords);
            w.WriteCharArray("WGNAMES", [":+:+:+:+", ":+:+:+:+", "PROD1", ":+:+:+:+", ":+:+:+:+"]);
            w.WriteInteArray("NUMS", [0, 0, 0, 63, 0]);
            w.WriteCharArray("UNITS", ["DAYS", "SM3/DAY", "BARSA", "BARSA", "SM3/DAY"]);
            w.WriteInteArray("STARTDAT", [1, 1, 2020]);
        }

        using (var w = new BinaryDataWriter(Path.Combine(dir, name + ".UNSMRY")))
        {
            w.WriteInteArray("SEQHDR", [1]);
            for (var i = 0; i < Steps.Length; i++)
            {
                w.WriteInteArray("MINISTEP", [i]);
                w.WriteRealArray("PARAMS", Steps[i]);
            }
        }

        return spec;
    }
}
