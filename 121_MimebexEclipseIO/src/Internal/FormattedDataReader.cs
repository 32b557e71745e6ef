using System.Globalization;
using System.Text;
using Mimebex.Eclipse.Common;

namespace Mimebex.Eclipse.IO.Internal;

/// <summary>
/// Reader for Eclipse formatted (ASCII) data files.
/// </summary>
public sealed class FormattedDataReader : IDisposable
{
    private readonly StreamReader _reader;
    private long _offset;

    /// <summary>
    /// Creates a new formatted data reader.
    /// </summary>
    public FormattedDataReader(string filePath)
    {
        // The StreamReader owns this stream and closes it when it is disposed.
        var stream = new FileStream(
            filePath,
            FileMode.Open,
            FileAccess.Read,
            FileShare.ReadWrite | FileShare.Delete);

        // Latin1 maps every byte to one char, so the char count kept in _offset equals the byte
        // offset that SeekTo passes to the base stream. Byte order mark detection is off, so no
        // leading bytes are skipped without being counted.
        _reader = new StreamReader(stream, Encoding.Latin1, false);
    }

    /// <summary>
    /// Whether EOF has been reached.
    /// </summary>
    public bool IsEof
    {
        get
        {
            // Blank line breaks between records are consumed and counted, which keeps _offset
            // equal to the true byte position.
            while (_reader.Peek() is '\n' or '\r')
            {
                _reader.Read();
                _offset++;
            }
            return _reader.Peek() < 0;
        }
    }

    /// <summary>
    /// Gets the current position.
    /// </summary>
    public long Position => _offset;

    /// <summary>
    /// Reads an array header.
    /// </summary>
    public EclipseArrayHeader ReadHeader()
    {
        // Skip opening quote and read keyword
        string keyword = ReadQuotedString(8).Trim();

        // Read count
        int count = ReadFormattedInt();

        // Read type code
        string typeCode = ReadQuotedString(4).Trim();

        var arrayType = EclipseFormatConstants.ParseTypeCode(typeCode);
        int elementSize = EclipseFormatConstants.GetElementSize(arrayType);

        // The data offset is the char count consumed so far. It is valid as a byte offset only
        // because of the Latin1 decoding.
        return new EclipseArrayHeader(keyword, count, arrayType, elementSize, _offset);
    }

    /// <summary>
    /// Reads an INTE array.
    /// </summary>
    public int[] ReadInteArray(EclipseArrayHeader header)
    {
        SeekTo(header);
        var result = new int[(int)header.Count];
        for (int i = 0; i < result.Length; i++)
        {
            result[i] = ReadFormattedInt();
        }
        return result;
    }

    /// <summary>
    /// Reads a REAL array.
    /// </summary>
    public float[] ReadRealArray(EclipseArrayHeader header)
    {
        SeekTo(header);
        var result = new float[(int)header.Count];
        for (int i = 0; i < result.Length; i++)
        {
            result[i] = ReadFormattedReal();
        }
        return result;
    }

    /// <summary>
    /// Reads a DOUB array.
    /// </summary>
    public double[] ReadDoubArray(EclipseArrayHeader header)
    {
        SeekTo(header);
        var result = new double[(int)header.Count];
        for (int i = 0; i < result.Length; i++)
        {
            result[i] = ReadFormattedDoub();
        }
        return result;
    }

    /// <summary>
    /// Reads a LOGI array.
    /// </summary>
    public bool[] ReadLogiArray(EclipseArrayHeader header)
    {
        SeekTo(header);
        var result = new bool[(int)header.Count];
        for (int i = 0; i < result.Length; i++)
        {
            result[i] = ReadFormattedLogi();
        }
        return result;
    }

    /// <summary>
    /// Reads a CHAR array.
    /// </summary>
    public string[] ReadCharArray(EclipseArrayHeader header)
    {
        SeekTo(header);
        var result = new string[(int)header.Count];
        for (int i = 0; i < result.Length; i++)
        {
            result[i] = ReadQuotedString(8).Trim();
        }
        return result;
    }

    /// <summary>
    /// Skips an array without reading.
    /// </summary>
    public void SkipArray(EclipseArrayHeader header)
    {
        if (header.ArrayType == EclipseArrayType.MESS || header.Count == 0)
        {
            return;
        }

        switch (header.ArrayType)
        {
            case EclipseArrayType.INTE:
                // Text values have no block markers to jump over, so each element is parsed and
                // discarded to advance _offset.
                for (int i = 0; i < header.Count; i++) ReadFormattedInt();
                break;
            case EclipseArrayType.REAL:
                for (int i = 0; i < header.Count; i++) ReadFormattedReal();
                break;
            case EclipseArrayType.DOUB:
                for (int i = 0; i < header.Count; i++) ReadFormattedDoub();
                break;
            case EclipseArrayType.LOGI:
                for (int i = 0; i < header.Count; i++) ReadFormattedLogi();
                break;
            case EclipseArrayType.CHAR:
                for (int i = 0; i < header.Count; i++) ReadQuotedString(8);
                break;
        }
    }

    public void Dispose()
    {
        _reader.Dispose();
    }

    private void SeekTo(EclipseArrayHeader header)
    {
        // Seeking is skipped when the reader is already in place, so sequential reads keep the
        // StreamReader buffer.
        if (_offset != header.DataPosition)
        {
            _reader.BaseStream.Seek(header.DataPosition, SeekOrigin.Begin);
            // Moving the base stream leaves stale chars in the StreamReader buffer. They must be
            // discarded or the next read returns old data.
            _reader.DiscardBufferedData();
            _offset = header.DataPosition;
        }
    }

    private string Read(int count)
    {
        char[] buffer = new char[count];
        // ReadBlock returns fewer chars only at end of input, and _offset advances by what was
        // actually read.
        int actualRead = _reader.ReadBlock(buffer, 0, count);
        _offset += actualRead;
        return new string(buffer, 0, actualRead);
    }

    private void ConsumeNewline()
    {
        // Handle both \r\n and \n
        if (_reader.Peek() == '\r')
        {
            Read(2); // Assume \r\n
        }
        else if (_reader.Peek() == '\n')
        {
            Read(1);
        }
    }

    private string ReadQuotedString(int length)
    {
        Read(1); // Opening '
        string actual = Read(length + 2);
        string result = actual.Trim('\'').Trim();
        ConsumeNewline();
        return result;
    }

    private int ReadFormattedInt()
    {
        // Each integer field is 4 leading chars followed by an 8-char value. A blank or unparsable
        // value becomes 0, so a bad header count yields an empty array.
        Read(4);
        string value = Read(8);
        ConsumeNewline();
        return int.TryParse(
            value,
            NumberStyles.Integer,
            CultureInfo.InvariantCulture,
            out int result) ? result : 0;
    }

    private float ReadFormattedReal()
    {
        // A real field is 2 leading chars followed by 15 value chars, the first of them the sign
        // ("  -0.50000000E+02"). A value that fails to parse becomes NaN instead of throwing.
        Read(2);
        string value = Read(15);
        ConsumeNewline();
        
        return float.TryParse(
            value,
            NumberStyles.Float,
            CultureInfo.InvariantCulture,
            out float result) ? result : float.NaN;
    }

    private double ReadFormattedDoub()
    {
        // A double field is 2 leading chars followed by 21 value chars, the first of them the sign.
        Read(2);
        string value = Read(21);
        ConsumeNewline();

        // Example: "0.12345678901234D+03" becomes "0.12345678901234E+03", which is
        // 123.45678901234.
        return double.TryParse(
            value.Replace('D', 'E'), // Eclipse uses D exponent
            NumberStyles.Float,
            CultureInfo.InvariantCulture,
            out double result) ? result : double.NaN;
    }

    private bool ReadFormattedLogi()
    {
        // Only an exact uppercase "T" reads as true. "F", "t" or a blank all give false.
        Read(2);
        string value = Read(1);
        ConsumeNewline();
        return value == "T";
    }
}
