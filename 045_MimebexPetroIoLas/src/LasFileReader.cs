/*
 * Parses LAS well-log text into a LasFile. The path-based Read picks an encoding from a byte order
 * mark or by trying a strict UTF-8 decode, while the stream-based Read takes the caller's
 * encoding; both pass a StreamReader to Parse. Parse reads every line and splits them into
 * sections at lines that start with '~'. It routes each section by its title's leading letters to
 * header, curve, free-text or data handling. Once the LasFile exists, PopulateData uses the file's
 * declared delimiter and NULL value to fill each curve's Data array on the same curve objects the
 * file holds.
 */
namespace Mimebex.Petro.Io.Las;

/// <summary>
/// Static reader for LAS (Log ASCII Standard) files.
/// </summary>
public static class LasFileReader
{
    /// <summary>
    /// Matches a full header line: group 1 is the mnemonic up to the first '.', group 2 is the unit
    /// (the non-space run right after the dot), group 3 is the value up to the first colon, and
    /// group 4 is the description. For example, "STRT.M   1670.0 : START DEPTH" gives STRT, M,
    /// 1670.0 and START DEPTH. Because group 3 is lazy, a value that itself contains a colon is cut
    /// at its first colon.
    /// </summary>
    private static readonly System.Text.RegularExpressions.Regex HeaderLineRegex =
        new( @"^\s*([^.]+?)\s*\.(\S*)\s+(.*?)\s*:\s*(.*?)\s*$",
             System.Text.RegularExpressions.RegexOptions.Compiled );

    /// <summary>
    /// Fallback for lines with no colon: the same mnemonic and unit groups, with everything after
    /// the whitespace taken as the value.
    /// </summary>
    private static readonly System.Text.RegularExpressions.Regex HeaderLineNoColonRegex =
        new( @"^\s*([^.]+?)\s*\.(\S*)\s+(.*?)\s*$",
             System.Text.RegularExpressions.RegexOptions.Compiled );

    /// <summary>
    /// Reads a LAS file from disk and parses the header sections and curve data.
    /// </summary>
    /// <param name="filePath">Path to the .las file.</param>
    public static LasFile Read( string filePath )
    {
        // The file is opened once here to probe its bytes, and possibly read whole for UTF-8
        // validation, before it is opened again below for parsing.
        var encoding = DetectEncoding( filePath );

        using var stream = System.IO.File.OpenRead( filePath );
        using var sr     = new System.IO.StreamReader( stream, encoding );

        // The WebName of the chosen encoding is stored on the LasFile, for example "utf-8" or
        // "windows-1252".
        return Parse( sr, encoding.WebName );
    }

    /// <summary>
    /// Reads a LAS file from a stream. The stream is not repositioned or closed.
    /// </summary>
    /// <param name="stream">
    /// The stream to read from (must be at position 0).</param>
    /// <param name="encoding">
    /// Optional encoding override. Defaults to UTF-8 when null — LAS files are
    /// typically ASCII/UTF-8.</param>
    public static LasFile Read( System.IO.Stream stream, System.Text.Encoding encoding = null )
    {
        // A null encoding falls back to UTF-8 before it is passed to the reader and before its
        // WebName is recorded.
        encoding ??= System.Text.Encoding.UTF8;

        // leaveOpen: true means disposing this reader at the end of the method does not close the
        // caller's stream.
        using var sr = new System.IO.StreamReader( stream, encoding, detectEncodingFromByteOrderMarks: true, bufferSize: -1, leaveOpen: true );

        return Parse( sr, encoding.WebName );
    }

    /// <summary>
    /// Determines a file encoding by checking for a BOM, and falling back to
    /// strict UTF-8 validation before choosing Windows-1252 (a superset of
    /// Latin-1 that is common in LAS files generated on Windows).
    /// </summary>
    private static System.Text.Encoding DetectEncoding( string filePath )
    {
        // .NET Core defaults to only UTF-8/UTF-16/UTF-32 in StreamReader; register the
        // CodePages provider so GetEncoding can resolve e.g. windows-1252 or ISO-8859-1.
        System.Text.Encoding.RegisterProvider( System.Text.CodePagesEncodingProvider.Instance );

        using ( var probe = System.IO.File.OpenRead( filePath ) )
        {
            var header = new byte[ 4 ];
            var read = probe.Read( header, 0, 4 );

            // The BOM checks run in this order because the UTF-32 LE mark FF FE 00 00 starts with
            // the UTF-16 LE mark FF FE, so the four-byte test must come before the two-byte one. A
            // file shorter than a given mark cannot match it, because of the read-count guards.
            if ( read >= 3 && header[ 0 ] == 0xEF && header[ 1 ] == 0xBB && header[ 2 ] == 0xBF )
            {
                return System.Text.Encoding.UTF8; // UTF-8 BOM
            }

            if ( read >= 4 && header[ 0 ] == 0xFF && header[ 1 ] == 0xFE && header[ 2 ] == 0x00 && header[ 3 ] == 0x00 )
            {
                return System.Text.Encoding.UTF32; // UTF-32 LE BOM
            }

            if ( read >= 2 && header[ 0 ] == 0xFF && header[ 1 ] == 0xFE )
            {
                return System.Text.Encoding.Unicode; // UTF-16 LE BOM
            }

            if ( read >= 2 && header[ 0 ] == 0xFE && header[ 1 ] == 0xFF )
            {
                return System.Text.Encoding.BigEndianUnicode; // UTF-16 BE BOM
            }

            // No BOM — attempt to validate the whole file as UTF-8. Throws
            // DecoderFallbackException if non-UTF-8 byte sequences are present.
            try
            {
                // throwOnInvalidBytes makes decoding raise DecoderFallbackException instead of
                // substituting replacement characters. That exception is the only signal used to
                // choose Windows-1252. Pure ASCII and empty files pass this check and are treated
                // as UTF-8.
                var utf8 = new System.Text.UTF8Encoding( encoderShouldEmitUTF8Identifier: false, throwOnInvalidBytes: true );
                using ( var fs = System.IO.File.OpenRead( filePath ) )
                using ( var sr = new System.IO.StreamReader( fs, utf8 ) )
                {
                    // The whole file is decoded into one string only to validate it, so memory use
                    // grows with file size.
                    sr.ReadToEnd();
                    return System.Text.Encoding.UTF8;
                }
            }
            catch ( System.Text.DecoderFallbackException )
            {
                return System.Text.Encoding.GetEncoding( 1252 ); // Windows-1252 (Latin-1 superset)
            }
        }
    }

    private static LasFile Parse( System.IO.TextReader reader, string encodingName )
    {
        // The whole input is buffered as lines before splitting, so the data section is held in
        // memory twice: once as text and once as parsed doubles.
        var lines = ReadAllLines( reader );
        var sections = SplitIntoSections( lines );

        var version   = new System.Collections.Generic.List<LasHeaderItem>();
        var wellInfo  = new System.Collections.Generic.List<LasHeaderItem>();
        var curves    = new System.Collections.Generic.List<LasCurveItem>();
        var parameter = new System.Collections.Generic.List<LasHeaderItem>();
        string other  = null;
        System.Collections.Generic.List<string> asciiLines = null;

        foreach ( var section in sections )
        {
            // The title is normalised before matching. For example, "~Curve Information" becomes
            // "CURVE INFORMATION" and "~Log_Definition" becomes "LOG_DEFINITION".
            var title = section.Title.ToUpperInvariant().TrimStart( '~' ).Trim();

            if ( IsVersionSection( title ) )
            {
                // Repeated sections of the same kind accumulate their items. Only ~O is
                // overwritten, so the last ~O section wins.
                version.AddRange( ParseHeaderLines( section.Lines ) );
            }
            else if ( IsWellSection( title ) )
            {
                wellInfo.AddRange( ParseHeaderLines( section.Lines ) );
            }
            else if ( IsCurveSection( title ) )
            {
                curves.AddRange( ParseCurveLines( section.Lines ) );
            }
            else if ( IsParameterSection( title ) )
            {
                parameter.AddRange( ParseHeaderLines( section.Lines ) );
            }
            else if ( IsOtherSection( title ) )
            {
                other = string.Join( System.Environment.NewLine, section.Lines );
            }
            else if ( IsDataSection( title ) && asciiLines == null )
            {
                // The first `~A` section wins if multiple appear.
                asciiLines = section.Lines;
            }
        }

        // The LasFile is built before the data is parsed because PopulateData reads Delimiter and
        // NullValue from it. The curve objects are shared with the file by reference, so filling
        // their Data afterwards is visible through file.Curves.
        var file = new LasFile( version, wellInfo, curves, parameter, other, encodingName );

        // Without a data section or without any curve definitions, every curve keeps its empty
        // Data array and SampleCount is zero.
        if ( asciiLines != null && curves.Count > 0 )
        {
            PopulateData( file, curves, asciiLines );
        }

        return file;
    }

    private static System.Collections.Generic.List<string> ReadAllLines( System.IO.TextReader reader )
    {
        var result = new System.Collections.Generic.List<string>();
        string line;
        while ( ( line = reader.ReadLine() ) != null )
        {
            // Strip common end-of-file markers (Ctrl+Z / null bytes) that some
            // generators leave behind after the ASCII data section.
            line = line.Replace( "\0", "" ).Replace( "\u001A", "" );
            result.Add( line );
        }

        return result;
    }

    private static System.Collections.Generic.List<(string Title, System.Collections.Generic.List<string> Lines)> SplitIntoSections(
        System.Collections.Generic.List<string> lines )
    {
        var sections = new System.Collections.Generic.List<(string Title, System.Collections.Generic.List<string> Lines)>();

        string title = null;
        var body = new System.Collections.Generic.List<string>();

        foreach ( var line in lines )
        {
            // Any line whose first non-blank character is '~' starts a new section. Lines before
            // the first such line are collected into a body that is never added, so they are
            // dropped.
            if ( line.TrimStart().StartsWith( '~' ) )
            {
                if ( title != null )
                {
                    // The finished section is added when the next title appears. The last section
                    // is added after the loop, because no later title follows it.
                    sections.Add( ( title, body ) );
                }

                title = line.Trim();
                body = new System.Collections.Generic.List<string>();
            }
            else
            {
                body.Add( line );
            }
        }

        if ( title != null )
        {
            sections.Add( ( title, body ) );
        }

        return sections;
    }

    private static bool IsVersionSection( string title ) => title.StartsWith( "V", System.StringComparison.OrdinalIgnoreCase );
    /// <summary>
    /// The tests use prefixes, so a title is classified by its first letter. For example, "WELL
    /// INFORMATION" matches W and "OTHER" matches O. Titles that start with a letter no test covers
    /// are ignored.
    /// </summary>
    private static bool IsWellSection( string title )    => title.StartsWith( "W", System.StringComparison.OrdinalIgnoreCase ) || title.StartsWith( "WELL", System.StringComparison.OrdinalIgnoreCase );
    private static bool IsCurveSection( string title )   => title.StartsWith( "C", System.StringComparison.OrdinalIgnoreCase )
                                                            || title.Equals( "LOG_DEFINITION", System.StringComparison.OrdinalIgnoreCase )
                                                            || title.Equals( "LOG_DEF", System.StringComparison.OrdinalIgnoreCase )
                                                            || title.StartsWith( "LOG_DEFINITION", System.StringComparison.OrdinalIgnoreCase );

    private static bool IsParameterSection( string title ) => title.StartsWith( "P", System.StringComparison.OrdinalIgnoreCase )
                                                              || title.StartsWith( "LOG_PARAMETER", System.StringComparison.OrdinalIgnoreCase );

    private static bool IsOtherSection( string title ) => title.StartsWith( "O", System.StringComparison.OrdinalIgnoreCase );

    private static bool IsDataSection( string title ) => title.StartsWith( "A", System.StringComparison.OrdinalIgnoreCase )
                                                         || title.Equals( "LOG_DATA", System.StringComparison.OrdinalIgnoreCase )
                                                         || title.StartsWith( "LOG_DATA", System.StringComparison.OrdinalIgnoreCase );

    private static System.Collections.Generic.List<LasHeaderItem> ParseHeaderLines( System.Collections.Generic.List<string> lines )
    {
        var items = new System.Collections.Generic.List<LasHeaderItem>();
        foreach ( var line in lines )
        {
            var item = ParseHeaderLine( line );
            if ( item != null )
            {
                items.Add( item );
            }
        }

        return items;
    }

    private static System.Collections.Generic.List<LasCurveItem> ParseCurveLines( System.Collections.Generic.List<string> lines )
    {
        var items = new System.Collections.Generic.List<LasCurveItem>();
        foreach ( var line in lines )
        {
            var item = ParseCurveLine( line );
            if ( item != null )
            {
                items.Add( item );
            }
        }

        return items;
    }

    /// <summary>
    /// Parses a `MNEMONIC.UNIT  DATA : DESCRIPTION` line, tolerating lines that
    /// omit the colon.
    /// </summary>
    private static LasHeaderItem ParseHeaderLine( string line )
    {
        var trimmed = line.TrimStart();
        // Blank lines, '#' comment lines and lines with no '.' are skipped before any regex runs,
        // so a line without a dot never becomes an item.
        if ( trimmed.Length == 0 || trimmed[ 0 ] == '#' || trimmed.IndexOf( '.' ) < 0 )
        {
            return null;
        }

        var m = HeaderLineRegex.Match( trimmed );
        if ( m.Success )
        {
            // The groups are trimmed again, so whitespace the lazy groups kept never reaches the
            // item.
            return new LasHeaderItem(
                m.Groups[ 1 ].Value.Trim(),
                m.Groups[ 2 ].Value.Trim(),
                m.Groups[ 3 ].Value.Trim(),
                m.Groups[ 4 ].Value.Trim() );
        }

        var m2 = HeaderLineNoColonRegex.Match( trimmed );
        if ( m2.Success )
        {
            return new LasHeaderItem(
                m2.Groups[ 1 ].Value.Trim(),
                m2.Groups[ 2 ].Value.Trim(),
                m2.Groups[ 3 ].Value.Trim(),
                string.Empty );
        }

        // A line with a dot that neither pattern matches, such as one with no whitespace after the
        // unit, is silently dropped.
        return null;
    }

    private static LasCurveItem ParseCurveLine( string line )
    {
        var trimmed = line.TrimStart();
        if ( trimmed.Length == 0 || trimmed[ 0 ] == '#' || trimmed.IndexOf( '.' ) < 0 )
        {
            return null;
        }

        var m = HeaderLineRegex.Match( trimmed );
        if ( m.Success )
        {
            // The third group, the value left of the colon, is passed as both the value and the
            // API code.
            return new LasCurveItem(
                m.Groups[ 1 ].Value.Trim(),
                m.Groups[ 2 ].Value.Trim(),
                m.Groups[ 3 ].Value.Trim(),
                m.Groups[ 4 ].Value.Trim() );
        }

        var m2 = HeaderLineNoColonRegex.Match( trimmed );
        if ( m2.Success )
        {
            return new LasCurveItem(
                m2.Groups[ 1 ].Value.Trim(),
                m2.Groups[ 2 ].Value.Trim(),
                m2.Groups[ 3 ].Value.Trim(),
                string.Empty );
        }

        return null;
    }

    private static void PopulateData( LasFile file, System.Collections.Generic.List<LasCurveItem> curves, System.Collections.Generic.List<string> dataLines )
    {
        // DLM TAB gives '\t' and DLM COMMA gives ','. Anything else, including a missing DLM,
        // gives a space.
        var delimiter = file.Delimiter;
        var nullValue = file.NullValue;
        var curveCount = curves.Count;

        // One buffer per curve; rows with fewer values than curves are tolerated.
        var buffers = new System.Collections.Generic.List<System.Collections.Generic.List<double>>( curveCount );
        for ( var c = 0; c < curveCount; c++ )
        {
            buffers.Add( new System.Collections.Generic.List<double>() );
        }

        foreach ( var raw in dataLines )
        {
            var line = raw.Trim();
            if ( line.Length == 0 || line[ 0 ] == '#' )
            {
                continue;
            }

            var tokens = SplitDataLine( line, delimiter );
            if ( tokens.Length == 0 )
            {
                continue;
            }

            // Tokens beyond the curve count are ignored. A short row adds values only to the first
            // tokens.Length buffers, so later curves end up with fewer samples than the depth
            // curve.
            for ( var c = 0; c < curveCount && c < tokens.Length; c++ )
            {
                if ( double.TryParse( tokens[ c ].Trim(),
                                     System.Globalization.NumberStyles.Any,
                                     System.Globalization.CultureInfo.InvariantCulture,
                                     out var value ) )
                {
                    // Column 0, the depth column, is never turned into NaN even when it equals the
                    // NULL value. For example, with NULL -999.25 and three curves, the row "1670.0
                    // -999.25 2.5" stores 1670.0, NaN and 2.5.
                    buffers[ c ].Add( c > 0 && value == nullValue ? double.NaN : value );
                }
                else
                {
                    // A token that does not parse, such as an empty field between two commas,
                    // becomes NaN in any column, including depth.
                    buffers[ c ].Add( double.NaN );
                }
            }
        }

        for ( var c = 0; c < curveCount; c++ )
        {
            // Data is set only after every row is read, so a curve's array is replaced in one
            // step.
            curves[ c ].Data = buffers[ c ].ToArray();
        }
    }

    /// <summary>
    /// Splitting on a null separator array breaks on any whitespace, tabs included, and
    /// RemoveEmptyEntries collapses runs. TAB and COMMA keep empty entries, so "1,,2" yields three
    /// tokens with an empty middle one.
    /// </summary>
    private static string[] SplitDataLine( string line, char delimiter )
    {
        // Space-delimited LAS data can have runs of multiple spaces — collapse them.
        return delimiter == ' '
            ? line.Split( null as char[], System.StringSplitOptions.RemoveEmptyEntries )
            : line.Split( delimiter );
    }
}
