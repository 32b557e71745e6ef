namespace Mimebex.Petro.Io.Las;

/// <summary>
/// The full contents of a LAS log file, organized by section.
/// </summary>
public class LasFile
{
    /// <summary>Creates a new <see cref="LasFile"/>.</summary>
    public LasFile(
        System.Collections.Generic.IReadOnlyList<LasHeaderItem> version,
        System.Collections.Generic.IReadOnlyList<LasHeaderItem> well,
        System.Collections.Generic.IReadOnlyList<LasCurveItem> curves,
        System.Collections.Generic.IReadOnlyList<LasHeaderItem> parameter,
        string other,
        string encoding )
    {
        // The lists are kept as given. LasFileReader builds the file before filling curve Data,
        // and that works only because these are the same curve instances it fills afterwards.
        Version = version;
        Well = well;
        Curves = curves;
        Parameter = parameter;
        Other = other;
        Encoding = encoding;
    }

    /// <summary>Version information section (~V), e.g. DLM, WRAP.</summary>
    public System.Collections.Generic.IReadOnlyList<LasHeaderItem> Version { get; }

    /// <summary>Well information section (~W), e.g. WELL, STRT, STOP, NULL.</summary>
    public System.Collections.Generic.IReadOnlyList<LasHeaderItem> Well { get; }

    /// <summary>Curve information section (~C / ~Log_Definition), including parsed sample data.</summary>
    public System.Collections.Generic.IReadOnlyList<LasCurveItem> Curves { get; }

    /// <summary>Parameter section (~P / ~Log_Parameter), e.g. MUD TYPE, BHT.</summary>
    public System.Collections.Generic.IReadOnlyList<LasHeaderItem> Parameter { get; }

    /// <summary>Free-form text from the Other Information section (~O), if any.</summary>
    public string Other { get; }

    /// <summary>The web name of the encoding used when the file was read (e.g. "utf-8", "windows-1252").</summary>
    public string Encoding { get; }

    /// <summary>LAS version declared via VERS (e.g. "1.2", "2.0").</summary>
    public string LasVersion => GetVersionValue("VERS") ?? "2.0";

    /// <summary>True if WRAP YES was specified (a value row may span multiple lines).</summary>
    public bool IsWrapped => string.Equals( GetVersionValue( "WRAP" ), "YES", System.StringComparison.OrdinalIgnoreCase );

    /// <summary>The column delimiter declared via DLM (<c>SPACE</c> when absent or SPACE).</summary>
    public char Delimiter
    {
        get
        {
            // Matched without regard to case. Any other value, or no DLM item at all, falls back
            // to space.
            switch ( GetVersionValue( "DLM" )?.ToUpperInvariant() )
            {
                case "TAB":   return '\t';
                case "COMMA": return ',';
                default:      return ' ';
            }
        }
    }

    /// <summary>The NULL value token declared in the well section (default -999.25).</summary>
    public double NullValue => GetWellDouble( "NULL" ) ?? -999.25d;

    /// <summary>Well name (WELL mnemonic).</summary>
    public string WellName  => GetWellValue( "WELL" );

    /// <summary>Company.</summary>
    public string Company   => GetWellValue( "COMP" );

    /// <summary>Unique well ID (UWI mnemonic).</summary>
    public string Uwi       => GetWellValue( "UWI" );

    /// <summary>API number (API mnemonic).</summary>
    public string Api       => GetWellValue( "API" );

    /// <summary>Field name.</summary>
    public string Field     => GetWellValue( "FLD" );

    /// <summary>Start depth of the log interval (STRT mnemonic), if declared.</summary>
    public double? Strt     => GetWellDouble( "STRT" );

    /// <summary>Stop depth of the log interval (STOP mnemonic), if declared.</summary>
    public double? Stop     => GetWellDouble( "STOP" );

    /// <summary>Depth step (STEP mnemonic). Zero indicates irregular sampling.</summary>
    public double? Step     => GetWellDouble( "STEP" );

    /// <summary>Logging date (DATE mnemonic).</summary>
    public string Date      => GetWellValue( "DATE" );

    /// <summary>
    /// The independent (depth) curve — always the first curve defined in the curve
    /// section. <c>null</c> if no curves were parsed.
    /// </summary>
    public LasCurveItem DepthCurve => Curves.Count > 0 ? Curves[ 0 ] : null;

    /// <summary>Number of samples per curve (depth curve length). Zero if no data was parsed.</summary>
    public int SampleCount => DepthCurve?.Data.Length ?? 0;

    /// <summary>
    /// Only the first item with a matching mnemonic counts (case-insensitive); later duplicates are
    /// never seen.
    /// </summary>
    private string GetVersionValue( string mnemonic ) => FindItem( Version, mnemonic )?.Value;
    private string GetWellValue( string mnemonic ) => FindItem( Well, mnemonic )?.Value;

    /// <summary>
    /// Returns null both when the mnemonic is absent and when its value does not parse. So a
    /// non-numeric NULL item still yields the -999.25 default.
    /// </summary>
    private double? GetWellDouble( string mnemonic )
    {
        var text = GetWellValue( mnemonic );
        if ( text == null )
        {
            return null;
        }

        // NumberStyles.Any with the invariant culture also accepts group separators and exponents,
        // e.g. "1,670.5" gives 1670.5 and "1E3" gives 1000.
        if ( double.TryParse( text, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var value ) )
        {
            return value;
        }

        return null;
    }

    /// <summary>
    /// Returns null when no item matches.
    /// </summary>
    private static LasHeaderItem FindItem( System.Collections.Generic.IReadOnlyList<LasHeaderItem> items, string mnemonic )
    {
        return System.Linq.Enumerable.FirstOrDefault(
            items,
            i => string.Equals( i.Mnemonic, mnemonic, System.StringComparison.OrdinalIgnoreCase ) );
    }
}
