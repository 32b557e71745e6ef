/*
 * Tests the ECLIPSE summary reader, case file resolution, array encoding and the summary service
 * against files that EclipseSummaryFiles writes into a per-test temp directory. Most tests start
 * from the three-step CASE pair, and some then damage the UNSMRY file to check how truncated or
 * malformed results are reported. The low-level tests write binary or formatted arrays directly
 * and read them back with EclipseFileReader.
 */
using Mimebex.Eclipse.Common;
using Mimebex.Eclipse.IO;
using Mimebex.Eclipse.IO.Internal;
using Mimebex.Eclipse.IO.Summary;
using Mimebex.Eclipse.IO.Summary.Services;

namespace Mimebex.Tests.EclipseIO;

public class EclipseSummaryTests : IDisposable
{
    private readonly string _dir = EclipseSummaryFiles.NewDirectory();

    /// <summary>
    /// Removes the temp directory together with every file the test wrote into it.
    /// </summary>
    public void Dispose() => Directory.Delete(_dir, true);

    [Fact]
    public void LoadDataset_TransposesStepsIntoVectors_AndDropsEmptyPlaceholderVectors()
    {
        var spec = EclipseSummaryFiles.Write(_dir);

        var dataset = new SummaryReader().LoadDataset(spec);

        Assert.False(dataset.IsTruncated);
        Assert.Equal(3, dataset.StepCount);
        // FGIR has the placeholder identifier and only zeros, so it is dropped.
        Assert.Equal(["TIME", "FOPR", "WBHP", "BPR"], dataset.Vectors.Select(v => v.Meta.Name));
        // Indexes count after the drop, so index 1 is FOPR, index 2 is WBHP and index 3 is BPR.
        var fopr = dataset.Vectors[1];
        Assert.Equal([100f, 200f, 300f], fopr.Data);
        Assert.Equal("SM3/DAY", fopr.Meta.Unit);
        Assert.Equal(("PROD1", 2020, 1, 1), (dataset.Vectors[2].Meta.Identifier, fopr.Meta.StartYear, fopr.Meta.StartMonth, fopr.Meta.StartDay));
        // Block 63 of 10x5x3: 62 = 2 + 1*10 + 1*50 zero-based, so cell 3,2,2.
        Assert.Equal(new GridBlock(3, 2, 2), dataset.Vectors[3].GetGridBlock());
    }

    [Fact]
    public void LoadDataset_StopsAtACutOffParamsBlock_AndReportsTheFile()
    {
        var spec = EclipseSummaryFiles.Write(_dir);
        var unsmry = Path.ChangeExtension(spec, ".UNSMRY");
        // Cutting 6 bytes off the end breaks the last PARAMS record, so only the first two
        // complete steps survive.
        using (var stream = new FileStream(unsmry, FileMode.Open))
            stream.SetLength(stream.Length - 6);

        var dataset = new SummaryReader().LoadDataset(spec);

        // TruncatedFile names the results file that ended early, not the spec.
        Assert.Equal(unsmry, dataset.TruncatedFile);
        Assert.Equal(2, dataset.StepCount);
        Assert.Equal([100f, 200f], dataset.Vectors.Single(v => v.Meta.Name == "FOPR").Data);
    }

    [Fact]
    public void LoadDataset_MalformedResults_GiveNoSteps_KeepingTimeAndNamedVectors()
    {
        var spec = EclipseSummaryFiles.Write(_dir);
        var unsmry = Path.ChangeExtension(spec, ".UNSMRY");
        var bytes = File.ReadAllBytes(unsmry);
        bytes[3] = 15; // the first header marker must be 16
        File.WriteAllBytes(unsmry, bytes);

        var dataset = new SummaryReader().LoadDataset(spec);

        using (var reader = new EclipseFileReader(unsmry))
            Assert.True(reader.IsTruncated);
        Assert.Equal((0, unsmry), (dataset.StepCount, dataset.TruncatedFile));
        // With no steps every vector is empty: placeholder ones go, TIME and WBHP:PROD1 stay.
        Assert.Equal(["TIME", "WBHP"], dataset.Vectors.Select(v => v.Meta.Name));
        // A spec path that does not exist throws ArgumentException and does not produce an empty
        // dataset.
        Assert.Throws<ArgumentException>(() => new SummaryReader().LoadDataset(Path.Combine(_dir, "NONE.SMSPEC")));
    }

    [Fact]
    public void ResolveSummary_PrefersUnifiedResults_AndFallsBackToTheOtherSpecKind()
    {
        var spec = EclipseSummaryFiles.Write(_dir);
        // An empty step file is enough to resolve the case; the unified CASE.UNSMRY is still
        // chosen as the results file.
        File.WriteAllBytes(Path.Combine(_dir, "CASE.S0001"), []);

        var fromStep = EclipseCase.ResolveSummary(Path.Combine(_dir, "CASE.S0001"))!;
        // Only the binary spec exists in the directory, so the formatted spec name resolves to
        // CASE.SMSPEC.
        var fromFormatted = EclipseCase.ResolveSummary(Path.Combine(_dir, "CASE.FSMSPEC"))!;

        Assert.Equal(["CASE.UNSMRY"], fromStep.Files(EclipseCaseRole.SummaryResults).Select(f => f.Name));
        Assert.Equal(spec, fromFormatted.File(EclipseCaseRole.SummarySpec)!.FullName);
        // A name with no summary files behind it resolves to null.
        Assert.Null(EclipseCase.ResolveSummary(Path.Combine(_dir, "OTHER.DATA")));
    }

    [Fact]
    public void BinaryArrays_SplitIntoBlocksOf1000Numbers()
    {
        var path = Path.Combine(_dir, "BLOCKS.X0001");
        // 1001 values force a second block that holds only the last number.
        var values = Enumerable.Range(0, 1001).Select(i => (float)i).ToArray();
        using (var w = new BinaryDataWriter(path))
            w.WriteRealArray("PRESSURE", values);

        using var reader = new EclipseFileReader(path);

        // One block of 1000 (4000 bytes + two markers) and one of 1: 4008 + 12, after the 24-byte header.
        Assert.Equal(4020, BinaryDataReader.CalculateDataSize(1001, EclipseArrayType.REAL));
        Assert.Equal(24 + 4020, new FileInfo(path).Length);
        Assert.Equal(values, reader.GetRealArray("PRESSURE", 0));
        // Index 0 holds REAL data, so asking for it as an integer array throws
        // InvalidDataException.
        Assert.Throws<InvalidDataException>(() => reader.GetInteArray(0));
    }

    [Fact]
    public void FormattedArrays_KeepTheSignOfNegativeRealAndDoubValues()
    {
        var path = Path.Combine(_dir, "CASE.FUNSMRY");
        // Each formatted header is a quoted 8-character name, a count and a quoted type; the
        // values follow in E or D exponent notation, with D marking DOUB.
        File.WriteAllText(path,
            " 'PARAMS  '           2 'REAL'\n  -0.50000000E+02   0.25000000E+01\n" +
            " 'VALUES  '           1 'DOUB'\n  -0.12345678901234D+03\n");

        using var reader = new EclipseFileReader(path);

        Assert.Equal([-50f, 2.5f], reader.GetRealArray("PARAMS", 0));
        Assert.Equal([-123.45678901234], reader.GetDoubArray("VALUES", 0));
    }

    [Fact]
    public void GetVectors_WindowByStepsSlicesEverySeries_AndATimeWindowOutsideTheRunThrows()
    {
        var spec = EclipseSummaryFiles.Write(_dir);
        var service = new SimSummaryService();

        // Steps 2 to 3 are requested for FOPR only; the service adds TIME ahead of it.
        var result = service.GetVectors(spec, ["FOPR"], 10, new SimVectorWindow { First = 2, Last = 3 }, default);

        Assert.Equal(["TIME", "FOPR"], result.Vectors.Select(v => v.Name));
        Assert.Equal([200d, 300d], result.Vectors[1].Data);
        // From and To are the TIME values of steps 2 and 3 (59 and 90 days), and the window covers
        // 2 of the run's 3 steps.
        Assert.Equal((59d, 90d, 2, 3), (result.Window.From, result.Window.To, result.Window.Steps, result.Window.RunSteps));
        var error = Assert.Throws<InvalidOperationException>(() =>
            service.GetVectors(spec, ["FOPR"], 10, SimVectorWindow.Parse("2021-01-01", null, null, null), default));
        // The message quotes the run's span, which is the first and last TIME values turned into
        // calendar dates from the start date.
        Assert.Contains("(2020-02-01 to 2020-03-31)", error.Message);
    }

    /// <summary>
    /// Block 11,1,1 lies outside the 10-cell first dimension, so its key becomes -1.
    /// </summary>
    [Fact]
    public void BlockKeys_AreRekeyedByLinearNumber_AndCellsOutsideTheGridBecomeMinusOne()
    {
        // 3 + (2-1)*10 + (2-1)*10*5 = 63.
        Assert.Equal("BPR::63, BPR::-1", SummaryBlockAddress.RewriteKeys("BPR:3,2,2, BPR:11,1,1", [10, 5, 3]));
    }
}
