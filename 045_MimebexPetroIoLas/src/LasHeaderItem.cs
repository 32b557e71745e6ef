namespace Mimebex.Petro.Io.Las;

/// <summary>
/// A header line of the form `MNEMONIC.UNIT  DATA : DESCRIPTION` found in the
/// version (~V), well (~W), parameter (~P), and curve (~C) sections.
/// </summary>
public class LasHeaderItem
{
    /// <summary>Creates a new header line item.</summary>
    public LasHeaderItem( string mnemonic, string unit, string value, string description )
    {
        // Stored exactly as given. LasFileReader passes trimmed strings; other callers may not.
        Mnemonic = mnemonic;
        Unit = unit;
        Value = value;
        Description = description;
    }

    /// <summary>The standard mnemonic (trimmed, e.g. "DEPT", "WELL", "NULL").</summary>
    public string Mnemonic { get; }

    /// <summary>The declared unit (trimmed, e.g. "m", "c/c", "DEGC", "F").</summary>
    public string Unit { get; }

    /// <summary>
    /// The raw data token declared to the left of the colon — a number, date,
    /// name, or other string depending on the mnemonic.
    /// </summary>
    public string Value { get; }

    /// <summary>Free-form description after the colon (may be empty).</summary>
    public string Description { get; }

    /// <summary>
    /// <see cref="Value"/> parsed as a double if possible; otherwise null.
    /// </summary>
    public double? NumericValue
    {
        get
        {
            // Returns null for a null or non-numeric Value. NumberStyles.Any also accepts group
            // separators and exponents, e.g. "1,670.5" gives 1670.5.
            if ( double.TryParse( Value,
                                  System.Globalization.NumberStyles.Any,
                                  System.Globalization.CultureInfo.InvariantCulture,
                                  out var value ) )
            {
                return value;
            }

            return null;
        }
    }

    /// <inheritdoc />
    public override string ToString() => $"{Mnemonic}.{Unit} {Value} : {Description}";
}
