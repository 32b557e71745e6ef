using Mimebex.Eclipse.IO.Summary;
using Mimebex.PO.Module.SimResultImport.Simulation;

namespace Mimebex.PO.Module.SimResultImport.Eclipse;

/// <summary>
/// Wraps the Eclipse layer behind the format-neutral reader contract: reads the
/// cleaned summary dataset and maps each native <see cref="SummaryVector"/> onto a
/// <see cref="SimulationDataVector"/>, adding a synthesized DATE vector where possible.
/// </summary>
public class EclipseSummaryVectorReader : ISimulationResultsReader
{
    private const string TimeKeyword = "TIME";

    /// <summary>
    /// The Eclipse DATE pseudo-vector, synthesized from TIME plus the dataset's start date.
    /// </summary>
    private const string DateKeyword = "DATE";

    private readonly string _datasetFileName;
    private readonly SummaryReader _summaryReader;

    public EclipseSummaryVectorReader(string datasetFileName)
    {
        _datasetFileName = datasetFileName;
        _summaryReader = new SummaryReader();
    }

    public SimulationFormat Format => SimulationFormat.Eclipse;

    public List<SimulationDataVector> ReadVectors(bool skipEmptyVectors = false)
    {
        // Each native vector maps to exactly one neutral vector, in the same order.
        var eclipseVectors = _summaryReader.LoadDatasetCleanedOutput(_datasetFileName);
        var datasetVectors = eclipseVectors.Select(Map).ToList();

        // BuildDate yields null when TIME is missing, the dataset's start date is invalid
        // or the file already carries a DATE vector, in which case DATE is simply omitted.
        SimulationDataVector? date = BuildDate(eclipseVectors);
        if (date is not null)
        {
            // DATE is appended last, so it also goes through the empty-identifier pass below.
            datasetVectors.Add(date);
        }
        // Without skipping, empty vectors are returned as well.
        if (!skipEmptyVectors)
        {
            return datasetVectors;
        }
        // The index steps back after RemoveAt so the element that slides into slot i is still
        // checked.
        for (int i = 0; i < datasetVectors.Count; i++)
        {
            // Only vectors flagged with an empty identifier are touched: those without data are
            // dropped, the rest keep their data with the identifier cleared.
            if (datasetVectors[i].HasEmptyIdentifier)
            {
                if (datasetVectors[i].IsEmpty)
                {
                    datasetVectors.RemoveAt(i--);
                }
                else
                {
                    datasetVectors[i].ClearIdentifier();
                }
            }
        }
        return datasetVectors;
    }

    /// <summary>
    /// Synthesizes the DATE pseudo-vector from the cleaned-up TIME vector: each element is
    /// TIME (days since the dataset's start date) added to that date. Returns null when
    /// there is no TIME, the dataset's start date is not a valid date, or the file already
    /// holds a DATE vector.
    /// </summary>
    private static SimulationDataVector? BuildDate(IReadOnlyList<SummaryVector> vectors)
    {
        // Matching is case-insensitive, and the first TIME vector wins.
        SummaryVector? time = vectors.FirstOrDefault(v =>
            string.Equals(v.Meta?.Name, TimeKeyword, StringComparison.OrdinalIgnoreCase));
        if (time?.Data is not { Length: > 0 } timeData || !TryStartDate(time.Meta, out DateTime start))
        {
            return null;
        }

        // A DATE vector read from the file takes precedence over the synthesized one.
        if (vectors.Any(v => string.Equals(v.Meta?.Name, DateKeyword, StringComparison.OrdinalIgnoreCase)))
        {
            return null;
        }

        // One date per TIME step; for example, start 2020-01-01 and TIME 31.5 give 2020-02-01
        // 12:00 as an OLE automation double.
        double[] absoluteDates = new double[time.Data.Length];
        for (int i = 0; i < absoluteDates.Length; i++)
        {
            absoluteDates[i] = start.AddDays(time.Data[i]).ToOADate();
        }

        // GroupKey is "D", so DATE groups with any mapped vector whose name starts with D.
        return new SimulationDataVector(DateKeyword, unit: "", num: 0, identifier: ":+:+:+:+")
        {
            Format = SimulationFormat.Eclipse,
            ValueKind = SimulationValueKind.Date,
            GroupKey = DateKeyword[..1],
            AxisKey = "",
            Data = absoluteDates
        };
    }

    /// <summary>
    /// Validates the SUMMARY header's start date, rejecting anything DateTime's constructor
    /// would throw on, including a day past the month's end.
    /// </summary>
    private static bool TryStartDate(SummaryVectorMeta meta, out DateTime start)
    {
        start = default;
        // Year and month are range-checked before DaysInMonth, which throws on out-of-range
        // values, so this order must stay.
        if (meta is null
            || meta.StartYear is < 1 or > 9999
            || meta.StartMonth is < 1 or > 12
            || meta.StartDay < 1
            || meta.StartDay > DateTime.DaysInMonth(meta.StartYear, meta.StartMonth))
        {
            return false;
        }
        start = new DateTime(meta.StartYear, meta.StartMonth, meta.StartDay);
        return true;
    }

    /// <summary>
    /// Adapts a native vector: metadata and grid dimensions are copied verbatim, the data
    /// array is widened to double, and the group key is the name's uppercased first letter.
    /// </summary>
    private static SimulationDataVector Map(SummaryVector vector)
    {
        SummaryVectorMeta metadata = vector.Meta;
        // Identifier and grid dimensions are passed through unchanged.
        var mapped = new SimulationDataVector(metadata.Name, metadata.Unit, metadata.Num, metadata.Identifier,
            new GridDimension(metadata.DivX, metadata.DivY, metadata.DivZ))
        {
            Format = SimulationFormat.Eclipse,
            GroupKey = string.IsNullOrEmpty(metadata.Name) ? "" : metadata.Name[..1].ToUpperInvariant(),
            AxisKey = "",
            Data = ToDoubles(vector.Data)
        };
        return mapped;
    }

    /// <summary>
    /// Null data becomes an empty array, so Data is never null.
    /// </summary>
    private static double[] ToDoubles(float[]? data)
    {
        if (data is null)
        {
            return [];
        }
        double[] values = new double[data.Length];
        for (int i = 0; i < data.Length; i++)
        {
            values[i] = data[i];
        }
        return values;
    }
}
