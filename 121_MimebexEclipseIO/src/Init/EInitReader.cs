using Mimebex.Eclipse.Common;
using Mimebex.Eclipse.IO.Grid;
using Mimebex.Eclipse.IO.Internal;

namespace Mimebex.Eclipse.IO.Init;

/// <summary>
/// Reader for Eclipse INIT files (.INIT).
/// </summary>
public sealed class EInitReader : IDisposable
{
    private readonly EclipseFileReader _reader;
    private GridDimensions? _dimensions;
    private int? _activeCells;
    private EclipseUnitSystem? _unitSystem;
    private IReadOnlyList<string>? _propertyNames;

    /// <summary>
    /// Creates an INIT file reader.
    /// </summary>
    public EInitReader(string filePath)
    {
        // This instance owns the file reader and disposes it.
        _reader = new EclipseFileReader(filePath);
    }

    /// <summary>
    /// Gets the grid dimensions.
    /// </summary>
    public GridDimensions Dimensions => _dimensions ??= ReadDimensions();

    /// <summary>
    /// Gets the active cell count.
    /// </summary>
    public int ActiveCells => _activeCells ??= ReadActiveCells();

    /// <summary>
    /// Gets the unit system used in this file.
    /// </summary>
    public EclipseUnitSystem UnitSystem => _unitSystem ??= ReadUnitSystem();

    /// <summary>
    /// Gets all property names (excludes header and special keywords).
    /// </summary>
    public IReadOnlyList<string> PropertyNames => _propertyNames ??= BuildPropertyNames();

    /// <summary>
    /// Checks if a property exists.
    /// </summary>
    public bool HasProperty(string name) => PropertyNames.Contains(name);

    /// <summary>
    /// Gets the type of a property.
    /// </summary>
    public EclipseArrayType GetPropertyType(string name) =>
        _reader.Headers.First(h => h.Keyword == name).ArrayType;

    /// <summary>
    /// Gets the length of a property.
    /// </summary>
    public long GetPropertyLength(string name) =>
        _reader.Headers.First(h => h.Keyword == name).Count;

    /// <summary>
    /// Gets a REAL property.
    /// </summary>
    public float[] GetRealProperty(string name) =>
        _reader.GetRealArray(name, 0);

    /// <summary>
    /// Gets an INTE property.
    /// </summary>
    public int[] GetIntProperty(string name) =>
        _reader.GetInteArray(name, 0);

    /// <summary>
    /// Gets a DOUB property.
    /// </summary>
    public double[] GetDoubleProperty(string name) =>
        _reader.GetDoubArray(name, 0);

    public void Dispose()
    {
        _reader.Dispose();
    }

    private GridDimensions ReadDimensions()
    {
        // NX, NY, NZ are at indices 8, 9, 10 in INTEHEAD array
        var inteHead = _reader.GetInteArray("INTEHEAD", 0);
        return new GridDimensions(
            inteHead[8],   // NX
            inteHead[9],   // NY
            inteHead[10]); // NZ
    }

    private int ReadActiveCells()
    {
        // NACTIVE is at index 11 in INTEHEAD array
        var inteHead = _reader.GetInteArray("INTEHEAD", 0);
        // There is no length check here. An INTEHEAD with fewer than 12 entries throws
        // IndexOutOfRangeException, and ReadDimensions needs at least 11 entries.
        return inteHead[11];
    }

    private EclipseUnitSystem ReadUnitSystem()
    {
        try
        {
            var inteHead = _reader.GetInteArray("INTEHEAD", 0);
            // Index 2 needs at least 3 entries, so a shorter INTEHEAD falls back to Metric.
            return inteHead.Length > 2
                ? EclipseUnits.FromInteheadWord(inteHead[2])
                : EclipseUnitSystem.Metric;
        }
        catch (Exception ex) when (ex is KeyNotFoundException or InvalidOperationException)
        {
            // Only these two exception types fall back to Metric. Any other error while reading
            // INTEHEAD propagates.
            return EclipseUnitSystem.Metric;
        }
    }

    private IReadOnlyList<string> BuildPropertyNames()
    {
        // The set uses the default ordinal comparer, so matching is case-sensitive and a keyword
        // in different case stays in the list.
        var excludeKeywords = new HashSet<string>
        {
            "INTEHEAD", "LOGIHEAD", "DOUBHEAD", "HIDDEN",
            "IGRP", "SGRP", "XGRP", "ZGRP",
            "IWEL", "SWEL", "XWEL", "ZWEL",
            "ICON", "SCON", "XCON",
            "STARTSOL", "ENDSOL"
        };

        // Distinct keeps the order of first appearance. A keyword stored several times is listed
        // once, and the Get*Property methods read occurrence 0.
        return _reader.Headers
            .Select(h => h.Keyword)
            .Where(k => !excludeKeywords.Contains(k))
            .Distinct()
            .ToList();
    }
}
