/*
 * Tests the LAS log reader on a LAS 2.0 file, a comma-delimited 3.0 stream, a wrapped 1.2 header,
 * damaged or non-LAS text, and a file that is not UTF-8. Write puts the text into a new temp
 * folder so each test reads its own file, and Las20 is also used by the import tests. The reader
 * splits the tilde sections, turns the null value into NaN and keeps what it can read instead of
 * failing.
 */
using System.Text;
using Mimebex.Petro.Io.Las;

namespace Mimebex.Tests.LasImport;

public class LasFileReaderTests
{
    /// <summary>A LAS 2.0 log: three curves, three depth steps, -999.25 as the null value.</summary>
    internal const string Las20 = """
        # made for the test
        ~Version Information
         VERS.   2.0 : CWLS LOG ASCII STANDARD - VERSION 2.0
         WRAP.    NO : ONE LINE PER DEPTH STEP
        ~Well Information
         STRT.M   1670.0 : START DEPTH
         STOP.M   1669.75 : STOP DEPTH
         STEP.M   -0.125 : STEP
         NULL.    -999.25 : NULL VALUE
         WELL.    ANY ET AL 12-34 : WELL
        ~Curve Information
         DEPT.M           : 1 DEPTH
         GR  .GAPI        : 2 GAMMA RAY
         RHOB.K/M3        : 3 BULK DENSITY
        ~Parameter Information
         BHT .DEGC   35.5 : BOTTOM HOLE TEMPERATURE
        ~Other
        Free text
        ~A  DEPTH  GR  RHOB
        1670.000   45.2     2550.0

        1669.875   -999.25  2560.0
        1669.750   47.0     -999.2500
        """;

    /// <summary>
    /// Each call makes a new directory named from a GUID, so the same file name can be used in
    /// several tests. The default encoding is UTF-8 without a byte order mark.
    /// </summary>
    internal static string Write(string text, string name, Encoding? encoding = null)
    {
        var dir = Path.Combine(Path.GetTempPath(), "las-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        var path = Path.Combine(dir, name);
        File.WriteAllText(path, text, encoding ?? new UTF8Encoding(false));
        return path;
    }

    [Fact]
    public void Read_Las20_SplitsSectionsAndTurnsNullsIntoNaN()
    {
        var las = LasFileReader.Read(Write(Las20, "a.las"));

        // With no DLM line the delimiter is a space, and WRAP NO reads as false.
        Assert.Equal(("2.0", false, ' ', -999.25), (las.LasVersion, las.IsWrapped, las.Delimiter, las.NullValue));
        Assert.Equal(("ANY ET AL 12-34", 1670.0, -0.125), (las.WellName, las.Strt, las.Step));
        Assert.Equal(new[] { "DEPT", "GR", "RHOB" }, las.Curves.Select(c => c.Mnemonic));
        // The description keeps the leading curve number from the header line, so it reads "2
        // GAMMA RAY".
        Assert.Equal(("GAPI", "2 GAMMA RAY"), (las.Curves[1].Unit, las.Curves[1].Description));
        var bht = Assert.Single(las.Parameter);
        Assert.Equal(("BHT", "DEGC", 35.5), (bht.Mnemonic, bht.Unit, bht.NumericValue));
        Assert.Equal("Free text", las.Other);
        // The blank line in the data block is skipped, so three rows give three samples.
        Assert.Equal(3, las.SampleCount);
        Assert.Equal(new[] { 1670.0, 1669.875, 1669.75 }, las.DepthCurve.Data);
        Assert.Equal(new[] { 45.2, double.NaN, 47.0 }, las.Curves[1].Data);
        // "-999.2500" is the same number as -999.25, so it also becomes NaN.
        Assert.Equal(new[] { 2550.0, 2560.0, double.NaN }, las.Curves[2].Data);
    }

    [Fact]
    public void Read_Las30Stream_CommaDelimitedLogSections_AndOwnNullValue()
    {
        const string text = """
            ~VERSION INFORMATION
            VERS.  3.0 : CWLS LOG ASCII STANDARD -VERSION 3.0
            WRAP.  NO  :
            DLM .  COMMA : DELIMITING CHARACTER
            ~WELL INFORMATION
            NULL.  -9999 : NULL VALUE
            ~Log_Definition
            DEPT.FT : DEPTH
            SP  .MV : SPONTANEOUS POTENTIAL
            ~Log_Data
            1000.5, 12.0
            1001.0,-9999
            """;
        using var stream = new MemoryStream(Encoding.UTF8.GetBytes(text));

        var las = LasFileReader.Read(stream);

        // DLM COMMA sets the delimiter to a comma, and NULL -9999 replaces the default -999.25.
        Assert.Equal(("3.0", ',', -9999.0), (las.LasVersion, las.Delimiter, las.NullValue));
        Assert.Equal(new[] { 1000.5, 1001.0 }, las.DepthCurve.Data);
        // "-9999" with no space after the comma still parses and maps to NaN.
        Assert.Equal(new[] { 12.0, double.NaN }, las.Curves[1].Data);
        Assert.True(stream.CanRead); // left open for the caller
    }

    [Fact]
    public void Read_WrapYes_IsReportedFromTheVersionSection()
    {
        var las = LasFileReader.Read(new MemoryStream(Encoding.ASCII.GetBytes("~V\nVERS. 1.2 : LAS 1.2\nWRAP. YES : MULTIPLE LINES PER DEPTH STEP\n")));
        Assert.Equal(("1.2", true), (las.LasVersion, las.IsWrapped));
    }

    [Fact]
    public void Read_TruncatedOrMalformedData_KeepsWhatCanBeRead()
    {
        // Cut off in the middle of the last row, with a mangled number in the row before.
        var cut = Las20[..Las20.LastIndexOf("1669.750", StringComparison.Ordinal)] + "1669.750   47.0";
        // The mangled value 25.60.0 becomes NaN instead of stopping the read. The cut last row
        // leaves the curves with 3, 3 and 2 values, so curve lengths can differ.
        var las = LasFileReader.Read(Write(cut.Replace("2560.0", "25.60.0"), "cut.las"));

        Assert.Equal(new[] { 3, 3, 2 }, las.Curves.Select(c => c.Data.Length));
        Assert.Equal(new[] { 2550.0, double.NaN }, las.Curves[2].Data);

        // Cut before the data: the curves are there, with no samples.
        var headerOnly = LasFileReader.Read(Write(Las20[..Las20.IndexOf("~A", StringComparison.Ordinal)], "h.las"));
        Assert.Equal((3, 0), (headerOnly.Curves.Count, headerOnly.SampleCount));

        // Not a LAS file at all: no sections, the defaults stand.
        var none = LasFileReader.Read(Write("just some text\n1 2 3\n", "x.las"));
        // With no sections, version 2.0 and null value -999.25 stay at their defaults.
        Assert.Equal((0, "2.0", -999.25), (none.Curves.Count, none.LasVersion, none.NullValue));

        // A missing path throws, while bad content does not.
        Assert.Throws<FileNotFoundException>(() => LasFileReader.Read(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".las")));
    }

    [Fact]
    public void Read_FileThatIsNotUtf8_FallsBackToWindows1252()
    {
        // Registering the code-pages provider makes code page 1252 available to write the test
        // file.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        var path = Write("~W\nWELL.  Café 1 : WELL\n", "w.las", Encoding.GetEncoding(1252));

        var las = LasFileReader.Read(path);

        // The é byte written in code page 1252 is not valid UTF-8, so the reader falls back and
        // reports windows-1252 as the encoding it used.
        Assert.Equal(("Café 1", "windows-1252"), (las.WellName, las.Encoding));
    }
}
