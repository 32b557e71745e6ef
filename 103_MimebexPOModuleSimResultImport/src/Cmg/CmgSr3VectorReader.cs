using Mimebex.Cmg.Io.Sr3;
using Mimebex.PO.Module.SimResultImport.Simulation;

namespace Mimebex.PO.Module.SimResultImport.Cmg;

/// <summary>
/// Format-neutral reader for a single CMG SR3 file: parses it through the Cmg.Io layer
/// and projects each CATEGORY-scoped <see cref="Sr3CategorySeries"/> onto per-channel
/// <see cref="SimulationDataVector"/>s (plus synthetic TIME and DATE vectors per category).
/// The CATEGORY is used as this format's group *and* axis key.
/// </summary>
public class CmgSr3VectorReader : ISimulationResultsReader
{
    private readonly string _filePath;
    private readonly Sr3Reader _reader;

    private const string TimeKeyword = "TIME";
    private const string DateKeyword = "DATE";
    private const string TimeUnit = "day";

    public CmgSr3VectorReader(string filePath)
    {
        _filePath = filePath;
        _reader = new Sr3Reader();
    }

    public SimulationFormat Format => SimulationFormat.Cmg;

    public List<SimulationDataVector> ReadVectors(bool skipEmptyVectors = false)
    {
        Sr3File file = _reader.Read(_filePath);
        var datasetVectors = new List<SimulationDataVector>();
        // Every category always gets TIME and DATE first, even when skipEmptyVectors is set or the
        // category has no steps.
        foreach (Sr3CategorySeries category in file.Categories)
        {
            // One key serves as both group and axis, so all vectors of a category share that
            // category's time axis.
            string categoryKey = category.Category.ToString();
            datasetVectors.Add(MapTime(category, categoryKey));
            datasetVectors.Add(MapDate(category, categoryKey));
            foreach (Sr3TimeSeries series in category.Series)
            {
                // When skipping, only series reporting IsEmpty are dropped.
                if (!skipEmptyVectors || !series.IsEmpty)
                {
                    datasetVectors.Add(Map(series, categoryKey));
                }
            }
        }
        return datasetVectors;
    }

    private static SimulationDataVector MapTime(Sr3CategorySeries category, string categoryKey)
    {
        return new SimulationDataVector(TimeKeyword, TimeUnit, num: 0, identifier: ":+:+:+:+")
        {
            Format = SimulationFormat.Cmg,
            GroupKey = categoryKey,
            AxisKey = categoryKey,
            Data = category.TimeSteps.Select(step => step.Days).ToArray()
        };
    }

    /// <summary>
    /// Derived once per CATEGORY from the time steps' dates, carried as absolute OLE
    /// automation doubles; a step without a date yields NaN. ValueKind is Date so the
    /// value is formatted as a calendar date instead of a raw OLE double.
    /// </summary>
    private static SimulationDataVector MapDate(Sr3CategorySeries category, string categoryKey)
    {
        return new SimulationDataVector(DateKeyword, unit: "", num: 0, identifier: ":+:+:+:+")
        {
            Format = SimulationFormat.Cmg,
            ValueKind = SimulationValueKind.Date,
            GroupKey = categoryKey,
            AxisKey = categoryKey,
            Data = category.TimeSteps.Select(step => step.Date?.ToOADate() ?? double.NaN).ToArray()
        };
    }

    private static SimulationDataVector Map(Sr3TimeSeries series, string categoryKey)
    {
        // Num is always 0 here; the series origin serves as the identifier.
        var vector = new SimulationDataVector(series.Keyword, series.Unit, num: 0, identifier: series.Origin)
        {
            Format = SimulationFormat.Cmg,
            GroupKey = categoryKey,
            AxisKey = categoryKey,
            // Cell is set only when the series has one and otherwise keeps the vector's default.
            Cell = series.Cell is { } cell ? new GridPosition(cell.I, cell.J, cell.K) : null
        };
        // Null values become an empty array, so Data is never null.
        vector.Data = series.Values ?? [];
        return vector;
    }
}
