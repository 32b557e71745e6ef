using Mimebex.Cmg.Io.Sr3.Internal;
using PureHDF;
using PureHDF.VOL.Native;

namespace Mimebex.Cmg.Io.Sr3;

// SR3 is the CMG results-file format: a single HDF5 container holding time-indexed
// series plus optional spatial properties. Results written before 2016 use the older
// .irf/.mrf pair, which is not read here.

/// <summary>
/// One step of the master time table. The <see cref="Index"/> is the step number used
/// for lookups.
/// </summary>
public readonly record struct Sr3TimeStep(int Index, double Days, double RawDate, DateTime? Date)
{
    /// <summary>True when the raw date could be decoded.</summary>
    public bool HasValidDate => Date.HasValue;
}

/// <summary>
/// A single named time series, one value per step, with its origin, keyword, name and
/// unit.
/// </summary>
public sealed class Sr3TimeSeries
{
    public Sr3TimeSeries(
        Sr3Category category,
        string origin,
        string keyword,
        string name,
        string unit,
        double[] values)
    {
        Category = category;
        Origin = origin;
        Keyword = keyword;
        Name = name;
        Unit = unit;
        Values = values;
    }

    public Sr3Category Category { get; }

    /// <summary>Well, group, sector or layer name.</summary>
    public string Origin { get; }

    public string Keyword { get; }
    public string Name { get; }
    public string Unit { get; }
    public double[] Values { get; }

    /// <summary>True when every value is zero.</summary>
    public bool IsEmpty
    {
        get
        {
            foreach (var value in Values)
            {
                if (value != 0)
                {
                    return false;
                }
            }

            return true;
        }
    }

    public override string ToString() => $"{Origin}:{Keyword}";

    /// <summary>
    /// Layer origins carry a K index that is not part of the well name, e.g.
    /// <c>INJECT (K=10)</c>. Null for the well/group/sector origins, which have none.
    /// </summary>
    public Sr3CellIndex? Cell { get; init; }

    /// <summary>
    /// The well a curve belongs to: the origin itself for wells, groups and sectors,
    /// and the well part of the origin for layers.
    /// </summary>
    public string? WellName { get; init; }

    /// <summary>Unit for display; <see cref="Unit"/> stays the stored one.</summary>
    public string DisplayUnit { get; init; } = string.Empty;
}

/// <summary>
/// An SR3 results file: the decoded master time table plus the requested
/// time-series categories. The whole file is read when this is constructed.
/// </summary>
/// <remarks>
/// SR3 is an HDF5 container; this reader must not expose backend-specific types
/// (PureHDF here), only plain .NET models.
/// </remarks>
public sealed class Sr3Reader
{
    /// <summary>
    /// This order is the order categories appear in the result.
    /// </summary>
    private static readonly Sr3Category[] AllCategories =
    [
        Sr3Category.Wells,
        Sr3Category.Groups,
        Sr3Category.Sectors,
        Sr3Category.Layers,
    ];

    /// <summary>Reads the master time table and every populated category.</summary>
    public Sr3File Read(string filePath) => Read(filePath, AllCategories);

    /// <summary>Reads the master time table and only the requested categories.</summary>
    public Sr3File Read(string filePath, IReadOnlyList<Sr3Category> categories)
    {
        if (string.IsNullOrWhiteSpace(filePath))
        {
            throw new ArgumentException("An SR3 file path is required.", nameof(filePath));
        }

        if (!File.Exists(filePath))
        {
            throw new FileNotFoundException("SR3 file not found.", filePath);
        }

        // Everything is read into arrays before this returns, because the container and its stream
        // are disposed at the end of the method.
        using var hdf = OpenFile(filePath);
        var masterTimeTable = ReadMasterTimeTable(hdf);

        var componentNames = ReadNames(hdf, "General/ComponentTable");
        var tracerNames = ReadNames(hdf, "General/TracerTable");
        var nameTable = Sr3NameTable.Build(
            TryReadCompound(hdf, "General/NameRecordTable"),
            TryReadCompound(hdf, "General/UnitsTable"),
            componentNames,
            tracerNames);

        var series = new List<Sr3CategorySeries>();
        // Iterating the fixed list keeps the output order Wells, Groups, Sectors, Layers whatever
        // the request's order, and a category requested twice is read once.
        foreach (var category in AllCategories)
        {
            if (!categories.Contains(category))
            {
                continue;
            }

            var categorySeries = ReadCategory(hdf, category, masterTimeTable, nameTable);
            // Null means the category group is absent or lacks Data, Origins or Variables, or its
            // data is not three-dimensional; such a category is simply left out.
            if (categorySeries is not null)
            {
                series.Add(categorySeries);
            }
        }

        return new Sr3File(
            filePath,
            ReadInfo(hdf),
            masterTimeTable,
            componentNames,
            tracerNames,
            series);
    }

    /// <summary>
    /// Opens the container. A file that cannot be opened as HDF5 throws
    /// InvalidDataException so a caller can tell it apart from a merely missing file.
    /// </summary>
    private static NativeFile OpenFile(string filePath)
    {
        // The opened file owns the stream and disposes it with itself; the stream is only
        // disposed here when opening fails.
        var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
        try
        {
            return H5File.Open(stream, false, null);
        }
        catch (Exception ex)
        {
            stream.Dispose();
            throw new InvalidDataException(
                $"'{filePath}' could not be opened as an SR3 file. SR3 is an HDF5 " +
                $"container; CMG results written before 2016 use the older .irf/.mrf " +
                $"pair, which this reader does not support.",
                ex);
        }
    }

    /// <summary>
    /// Reads only the spatial properties and the grid shape that resolves them.
    ///
    /// Separate from <see cref="Read"/> deliberately: the time series and the spatial
    /// properties are independent parts of the file. Pass <paramref name="keywords"/> to
    /// narrow further; with nothing passed every spatial property is read.
    /// </summary>
    public Sr3SpatialData ReadSpatial(string filePath, IReadOnlyList<string>? keywords = null)
    {
        if (string.IsNullOrWhiteSpace(filePath))
        {
            throw new ArgumentException("An SR3 file path is required.", nameof(filePath));
        }

        if (!File.Exists(filePath))
        {
            throw new FileNotFoundException("SR3 file not found.", filePath);
        }

        using var hdf = OpenFile(filePath);
        var masterTimeTable = ReadMasterTimeTable(hdf);
        var nameTable = Sr3NameTable.Build(
            TryReadCompound(hdf, "General/NameRecordTable"),
            TryReadCompound(hdf, "General/UnitsTable"),
            ReadNames(hdf, "General/ComponentTable"),
            ReadNames(hdf, "General/TracerTable"));

        return new Sr3SpatialData(
            filePath,
            ReadGrid(hdf),
            ReadSpatialProperties(hdf, masterTimeTable, nameTable, keywords),
            ReadRanges(hdf));
    }

    // The GRID group holds the cell layout: one dataset per array, with the grid
    // dimensions and the active-cell flags among them.
    private static Sr3Grid? ReadGrid(PureHDF.IH5Group root)
    {
        var gridPath = FindGridPath(root);
        if (gridPath is null)
        {
            return null;
        }

        var grid = root.Group(gridPath);
        // Names differing only in case collapse into one entry, and the later one wins.
        var arrays = new Dictionary<string, double[]>(StringComparer.OrdinalIgnoreCase);
        foreach (var child in grid.Children())
        {
            if (child is PureHDF.IH5Dataset dataset)
            {
                arrays[child.Name] = Sr3NumericArray.Read(dataset);
            }
        }

        // Without ICSTPS the active flags are empty rather than all true; any non-zero value
        // counts as active.
        bool[] active = arrays.TryGetValue("ICSTPS", out var flags)
            ? flags.Select(flag => flag != 0).ToArray()
            : [];
        return new Sr3Grid(
            Scalar(arrays, "IGNTID"),
            Scalar(arrays, "IGNTJD"),
            Scalar(arrays, "IGNTKD"),
            active,
            arrays);
    }

    // The first SpatialProperties sub-group that carries a GRID holds the cell layout.
    private static string? FindGridPath(PureHDF.IH5Group root)
    {
        if (!root.LinkExists("SpatialProperties"))
        {
            return null;
        }

        // Only the first mesh with a GRID is used, in the order the container lists its children.
        foreach (var mesh in root.Group("SpatialProperties").Children())
        {
            if (mesh is PureHDF.IH5Group group && group.LinkExists("GRID"))
            {
                return $"SpatialProperties/{mesh.Name}/GRID";
            }
        }

        return null;
    }

    /// <summary>
    /// A missing or empty array gives 0; the stored double is truncated toward zero.
    /// </summary>
    private static int Scalar(Dictionary<string, double[]> arrays, string name) =>
        arrays.TryGetValue(name, out var values) && values.Length > 0 ? (int)values[0] : 0;

    // SpatialProperties holds one sub-group per time step, named by the step index, with
    // one dataset per property.
    private static IReadOnlyList<Sr3SpatialProperty> ReadSpatialProperties(
        PureHDF.IH5Group root,
        IReadOnlyList<Sr3TimeStep> masterTimeTable,
        Sr3NameTable nameTable,
        IReadOnlyList<string>? keywords)
    {
        if (!root.LinkExists("SpatialProperties"))
        {
            return [];
        }

        // An empty keyword list is treated like null, so every property is read.
        var wanted = keywords is { Count: > 0 }
            ? new HashSet<string>(keywords, StringComparer.OrdinalIgnoreCase)
            : null;

        var properties = new List<Sr3SpatialProperty>();
        foreach (var step in root.Group("SpatialProperties").Children())
        {
            // Only sub-groups named by an integer are time steps. The Statistics dataset and any
            // non-numeric mesh group are skipped here.
            if (step is not PureHDF.IH5Group stepGroup
                || !int.TryParse(step.Name, out var stepIndex))
            {
                continue;
            }

            // A step index missing from the master table yields default(Sr3TimeStep): Index 0,
            // Days 0 and a null Date.
            var timeStep = masterTimeTable.FirstOrDefault(s => s.Index == stepIndex);

            foreach (var child in stepGroup.Children())
            {
                if (child is not PureHDF.IH5Dataset dataset
                    || wanted is not null && !wanted.Contains(child.Name))
                {
                    continue;
                }

                var info = nameTable.Resolve(child.Name);
                properties.Add(new Sr3SpatialProperty(
                    child.Name,
                    info.Name,
                    info.Unit,
                    timeStep,
                    Sr3NumericArray.Read(dataset)) { DisplayUnit = info.DisplayUnit });
            }
        }

        return properties;
    }

    // The Statistics compound carries the minimum and maximum per keyword.
    private static IReadOnlyList<Sr3PropertyRange> ReadRanges(PureHDF.IH5Group root)
    {
        var table = TryReadCompound(root, "SpatialProperties/Statistics");
        if (table is null)
        {
            return [];
        }

        var ranges = new List<Sr3PropertyRange>(table.Count);
        for (var r = 0; r < table.Count; r++)
        {
            ranges.Add(new Sr3PropertyRange(
                table.GetString(r, "Keyword"),
                table.GetDouble(r, "Min"),
                table.GetDouble(r, "Max")));
        }

        return ranges;
    }

    private static Sr3FileInfo ReadInfo(PureHDF.IH5Group root)
    {
        // Both titles feed Summary, with their quotes trimmed and blank ones dropped.
        var rawTitles = new[]
        {
            Attribute(root, "Title 1"),
            Attribute(root, "Title 2"),
        };
        // Titles are joined with a single space; with both blank the summary is empty.
        var title = string.Join(' ', rawTitles
            .Select(t => t.Trim('\'', '"')).Where(t => t.Length > 0));

        return new Sr3FileInfo(
            Attribute(root, "Simulator Name"),
            Attribute(root, "Simulator Version"),
            Attribute(root, "SR3 Version"),
            title);
    }

    /// <summary>
    /// Any missing or unreadable attribute gives an empty string rather than an error. Only the
    /// first element of a string array is used.
    /// </summary>
    private static string Attribute(PureHDF.IH5Group root, string name)
    {
        try
        {
            if (!root.AttributeExists(name))
            {
                return string.Empty;
            }

            var values = root.Attribute(name).Read<string[]>();
            return values.Length > 0 ? values[0].Trim() : string.Empty;
        }
        catch (Exception)
        {
            return string.Empty;
        }
    }

    private static IReadOnlyList<Sr3TimeStep> ReadMasterTimeTable(PureHDF.IH5Group root)
    {
        // The master time table is the one required table, and its absence is what marks a file as
        // unreadable.
        var table = TryReadCompound(root, "General/MasterTimeTable")
                    ?? throw new InvalidDataException(
                        "'General/MasterTimeTable' is missing — the file is not a readable SR3 results container.");

        var steps = new List<Sr3TimeStep>(table.Count);
        for (var r = 0; r < table.Count; r++)
        {
            // The raw date is kept even when decoding fails, so a caller can still show it.
            var date = table.GetDouble(r, "Date");
            steps.Add(new Sr3TimeStep(
                Index: table.GetInt32(r, "Index"),
                Days: table.GetDouble(r, "Offset in days"),
                RawDate: date,
                Date: Sr3DateDecoder.Decode(date)));
        }

        return steps;
    }

    private static IReadOnlyList<string> ReadNames(PureHDF.IH5Group root, string path)
    {
        var table = TryReadCompound(root, path);
        if (table is null)
        {
            return [];
        }

        var names = new List<string>(table.Count);
        for (var r = 0; r < table.Count; r++)
        {
            names.Add(table.GetString(r, "Name"));
        }

        return names;
    }

    // Reads every origin of one category. The origins array gives the origin names; the
    // variables array gives the keyword/unit per column through the name tables.
    private static Sr3CategorySeries? ReadCategory(
        PureHDF.IH5Group root,
        Sr3Category category,
        IReadOnlyList<Sr3TimeStep> masterTimeTable,
        Sr3NameTable nameTable)
    {
        var groupPath = $"TimeSeries/{Sr3Paths.Group(category)}";
        if (!root.LinkExists(groupPath))
        {
            return null;
        }

        var group = root.Group(groupPath);
        if (!group.LinkExists("Data")
            || !group.LinkExists("Origins")
            || !group.LinkExists("Variables"))
        {
            return null;
        }

        // Clean turns null entries into empty strings, so blank origins can be skipped below.
        var origins = group.Dataset("Origins").Read<string[]>().Select(Clean).ToArray();
        var variables = group.Dataset("Variables").Read<string[]>().Select(Clean).ToArray();
        var categorySteps = ResolveTimeSteps(group, masterTimeTable);

        // Data is stored [tstep, variable, origin]. Read the flat buffer once and index
        // it ourselves rather than issuing one hyperslab read per series.
        var dataset = group.Dataset("Data");
        ulong[] d = dataset.Space.Dimensions;
        // Any layout other than three dimensions is treated like a missing group, and the category
        // is left out.
        if (d.Length != 3)
        {
            return null;
        }

        int ntd = (int)d[0], nv = (int)d[1], len = (int)d[2];
        // The whole dataset is held in memory: d[0]*d[1]*d[2] doubles.
        double[] buffer = dataset.Read<double[]>();
        // The counts are clamped to the names and steps available, so a Data array larger than
        // Origins, Variables or the step list never indexes past them. The extra columns and rows
        // are dropped.
        nv = Math.Min(nv, variables.Length);
        len = Math.Min(len, origins.Length);
        ntd = Math.Min(ntd, categorySteps.Count);

        var series = new List<Sr3TimeSeries>(len * nv);

        // Strides use the stored dimensions, not the clamped counts, because the buffer keeps its
        // full layout. For d = [10, 3, 5] the stride is 15 and the vstride is 5, so t=2, v=1, o=4
        // reads index 2*15 + 1*5 + 4 = 39.
        int stride = (int)d[1] * (int)d[2];   // doubles per time step
        int vstride = (int)d[2];              // doubles per variable row

        // Only non-blank origins are listed, so a position here can differ from the origin's
        // column in Data.
        var names = new List<string>();
        for (var o = 0; o < len; o++)
        {
            // Blank origins are skipped but keep their position o, because the buffer offset still
            // needs the original column.
            if (origins[o].Length == 0)
            {
                continue;
            }

            names.Add(origins[o]);

            // Only layers name a cell; wells, groups and sectors have no K index, and
            // letting the general case through would rewrite a name containing a
            // parenthesised word.
            (string well, Sr3CellIndex? cell) =
                category == Sr3Category.Layers ? Sr3LayerOrigin.Split(origins[o])
                                               : (origins[o], null);

            for (var v = 0; v < nv; v++)
            {
                var variable = nameTable.Resolve(variables[v]);
                // Each series has ntd values, the smaller of the stored step rows and the resolved
                // steps.
                var values = new double[ntd];
                for (var t = 0; t < ntd; t++)
                {
                    values[t] = buffer[t * stride + v * vstride + o];
                }

                series.Add(new Sr3TimeSeries(
                    category: category,
                    origin: origins[o],
                    keyword: variable.Keyword,
                    name: variable.Name,
                    unit: variable.Unit,
                    values: values)
                {
                    DisplayUnit = variable.DisplayUnit,
                    WellName = well,
                    Cell = cell,
                });
            }
        }

        return new Sr3CategorySeries(category, names, categorySteps, series);
    }

    private static IReadOnlyList<Sr3TimeStep> ResolveTimeSteps(
        PureHDF.IH5Group group,
        IReadOnlyList<Sr3TimeStep> masterTimeTable)
    {
        // Without a Timesteps dataset the category follows the master time table.
        if (!group.LinkExists("Timesteps"))
        {
            return masterTimeTable;
        }

        var steps = group.Dataset("Timesteps").Read<int[]>();
        // If the master table repeats an Index, the later row wins.
        var byIndex = new Dictionary<int, Sr3TimeStep>(masterTimeTable.Count);
        foreach (var step in masterTimeTable)
        {
            byIndex[step.Index] = step;
        }

        var resolved = new List<Sr3TimeStep>(steps.Length);
        foreach (var index in steps)
        {
            // An unknown index still gets an entry, with NaN days and no date, so the list stays
            // aligned row for row with Data.
            resolved.Add(byIndex.TryGetValue(index, out var step)
                ? step
                : new Sr3TimeStep(index, Days: double.NaN, RawDate: 0, Date: null));
        }

        return resolved;
    }

    private static Sr3CompoundTable? TryReadCompound(PureHDF.IH5Group root, string path) =>
        root.LinkExists(path) ? Sr3CompoundTable.Read(root.Dataset(path)) : null;

    /// <summary>
    /// Null becomes empty, so callers never see a null name.
    /// </summary>
    private static string Clean(string value) => value?.Trim() ?? string.Empty;
}

/// <summary>
/// The spatial properties and the mesh that resolves them, read without the time
/// series — the raw data a viewer colours, indexed per cell.
/// </summary>
public sealed class Sr3SpatialData
{
    public Sr3SpatialData(
        string filePath,
        Sr3Grid? grid,
        IReadOnlyList<Sr3SpatialProperty> properties,
        IReadOnlyList<Sr3PropertyRange> ranges)
    {
        FilePath = filePath;
        Grid = grid;
        Properties = properties;
        Ranges = ranges;
    }

    public string FilePath { get; }

    /// <summary>The grid layout the property arrays are stored in; null when the
    /// file carries no GRID.</summary>
    public Sr3Grid? Grid { get; }

    /// <summary>One entry per (keyword, time step) actually recorded.</summary>
    public IReadOnlyList<Sr3SpatialProperty> Properties { get; }

    public IReadOnlyList<Sr3PropertyRange> Ranges { get; }

    /// <summary>
    /// Keywords are kept distinct case-sensitively here, while ForKeyword matches ignoring case.
    /// </summary>
    public IReadOnlyList<string> Keywords =>
        Properties.Select(p => p.Keyword).Distinct(StringComparer.Ordinal).ToList();

    /// <summary>
    /// Distinct compares every field of the time step, not only its Index.
    /// </summary>
    public IReadOnlyList<Sr3TimeStep> TimeSteps =>
        Properties.Select(p => p.TimeStep).Distinct().OrderBy(s => s.Index).ToList();

    public IEnumerable<Sr3SpatialProperty> ForKeyword(string keyword) =>
        Properties
            .Where(p => string.Equals(p.Keyword, keyword, StringComparison.OrdinalIgnoreCase))
            .OrderBy(p => p.TimeStep.Index);
}

/// <summary>One property at one time step, one value per cell in the file's order.</summary>
public sealed class Sr3SpatialProperty
{
    public Sr3SpatialProperty(string keyword, string name, string unit, Sr3TimeStep timeStep, double[] values)
    {
        Keyword = keyword;
        Name = name;
        Unit = unit;
        TimeStep = timeStep;
        Values = values;
    }

    public string Keyword { get; }
    public string Name { get; }
    public string Unit { get; }
    public Sr3TimeStep TimeStep { get; }
    public double[] Values { get; }

    /// <summary>Unit for display; <see cref="Unit"/> stays the stored one.</summary>
    public string DisplayUnit { get; init; } = string.Empty;

    public override string ToString() => $"{Keyword}@{TimeStep.Index}";
}
