namespace Mimebex.Petro.Io.Las;

/// <summary>
/// A curve definition from the <c>~CURVE INFORMATION</c> section, plus the actual
/// sample data once parsed.
/// </summary>
public class LasCurveItem : LasHeaderItem
{
    /// <summary>Creates a curve definition with an empty dataset.</summary>
    public LasCurveItem( string mnemonic, string unit, string apiCode, string description )
        : base( mnemonic, unit, apiCode, description )
    {
        // ApiCode holds the same string the base class stores as Value, so for a curve the two
        // always match.
        ApiCode = apiCode;
        // Starts as an empty array rather than null, so SampleCount and Data.Length work before
        // any data is attached.
        Data = System.Array.Empty<double>();
    }

    /// <summary>The API code declared in the curve information (left of the colon).</summary>
    public string ApiCode { get; }

    /// <summary>The sample data for this curve. Empty until <see cref="LasFileReader"/> populates it.</summary>
    public double[] Data { get; internal set; }
}
