/*
 * Writes Eclipse binary arrays in the layout BinaryDataReader parses: a 24-byte header framed by
 * the marker 16, then the values split into blocks, each preceded and followed by its big-endian
 * byte count. Each Write*Array call writes its header and then passes an element writer to
 * WriteBlocked, which flushes once the array is complete. Arrays land in the file in the order the
 * calls are made.
 */
using System.Buffers.Binary;
using System.Text;
using Mimebex.Eclipse.Common;

namespace Mimebex.Eclipse.IO.Internal;

/// <summary>
/// Writer for Eclipse binary format files.
/// </summary>
public sealed class BinaryDataWriter : IDisposable
{
    private readonly FileStream _stream;
    private readonly BinaryWriter _writer;
    private readonly Encoding _encoding;
    /// <summary>
    /// Set by Dispose so that disposal runs once and WriteHeader and Flush throw
    /// ObjectDisposedException afterwards.
    /// </summary>
    private bool _disposed;

    /// <summary>
    /// Creates a new binary data writer.
    /// </summary>
    public BinaryDataWriter(string filePath)
    {
        // Register code page encodings so that code page 1251 is available
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        // A single-byte encoding keeps WriteFixedString's encoded length equal to the character
        // count for the field widths used here.
        _encoding = Encoding.GetEncoding(1251);
        // FileMode.Create replaces any existing file; other processes may only read it while it is
        // being written.
        _stream = new FileStream(
            filePath,
            FileMode.Create,
            FileAccess.Write,
            FileShare.Read);
        _writer = new BinaryWriter(_stream, _encoding);
    }

    /// <summary>
    /// Gets the current position in the stream.
    /// </summary>
    public long Position => _stream.Position;

    /// <summary>
    /// Writes an array header.
    /// </summary>
    public void WriteHeader(string keyword, long count, EclipseArrayType arrayType)
    {
        // Emits the 24 bytes ReadHeader expects; the checked cast throws OverflowException for a
        // count above int.MaxValue instead of writing a wrapped count.
        ObjectDisposedException.ThrowIf(_disposed, this);

        // Head marker
        WriteBigEndianInt32(16);

        // Keyword (8 chars)
        WriteFixedString(keyword, 8);

        // Count
        WriteBigEndianInt32(checked((int)count));

        // Type code (4 chars)
        WriteFixedString(EclipseFormatConstants.GetTypeCode(arrayType), 4);

        // Tail marker
        WriteBigEndianInt32(16);
    }

    /// <summary>
    /// Writes an INTE array.
    /// </summary>
    public void WriteInteArray(string keyword, int[] values)
    {
        ArgumentNullException.ThrowIfNull(values);

        WriteHeader(keyword, values.Length, EclipseArrayType.INTE);

        // WriteBlocked passes absolute element indexes, so the lambda indexes the whole input
        // array.
        WriteBlocked(values.Length, EclipseArrayType.INTE, i => WriteBigEndianInt32(values[i]));
    }

    /// <summary>
    /// Writes a REAL array.
    /// </summary>
    public void WriteRealArray(string keyword, float[] values)
    {
        ArgumentNullException.ThrowIfNull(values);

        WriteHeader(keyword, values.Length, EclipseArrayType.REAL);

        WriteBlocked(values.Length, EclipseArrayType.REAL, i => WriteBigEndianSingle(values[i]));
    }

    /// <summary>
    /// Writes a DOUB array.
    /// </summary>
    public void WriteDoubArray(string keyword, double[] values)
    {
        ArgumentNullException.ThrowIfNull(values);

        WriteHeader(keyword, values.Length, EclipseArrayType.DOUB);

        WriteBlocked(values.Length, EclipseArrayType.DOUB, i => WriteBigEndianDouble(values[i]));
    }

    /// <summary>
    /// Writes a LOGI array.
    /// </summary>
    public void WriteLogiArray(string keyword, bool[] values)
    {
        ArgumentNullException.ThrowIfNull(values);

        WriteHeader(keyword, values.Length, EclipseArrayType.LOGI);

        WriteBlocked(values.Length, EclipseArrayType.LOGI, i =>
        {
            // True is written as FF FF FF FF, one of the two words BinaryDataReader reads as true;
            // false is all zero bytes.
            uint logical = values[i] ? 0xFFFFFFFFu : 0u;
            WriteBigEndianUInt32(logical);
        });
    }

    /// <summary>
    /// Writes a CHAR array.
    /// </summary>
    public void WriteCharArray(string keyword, string[] values)
    {
        ArgumentNullException.ThrowIfNull(values);

        WriteHeader(keyword, values.Length, EclipseArrayType.CHAR);

        // A null element is written as 8 spaces, which the reader trims back to an empty string.
        WriteBlocked(values.Length, EclipseArrayType.CHAR, i => WriteFixedString(values[i] ?? string.Empty, 8));
    }

    /// <summary>
    /// Writes a MESS marker.
    /// </summary>
    public void WriteMess(string keyword)
    {
        // A zero count makes WriteBlocked unnecessary: MESS headers carry no data blocks.
        WriteHeader(keyword, 0, EclipseArrayType.MESS);
        Flush();
    }

    /// <summary>
    /// Flushes the writer.
    /// </summary>
    public void Flush()
    {
        ObjectDisposedException.ThrowIf(_disposed, this);
        _writer.Flush();
        _stream.Flush();
    }

    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;

        _writer.Dispose();
        _stream.Dispose();
    }

    private void WriteBlocked(int count, EclipseArrayType type, Action<int> writeElement)
    {
        // Empty and MESS arrays get only their header, matching CalculateDataSize returning 0 for
        // them.
        if (count == 0 || type == EclipseArrayType.MESS)
        {
            Flush();
            return;
        }

        int elementSize = EclipseFormatConstants.GetElementSize(type);
        int maxPerBlock = EclipseFormatConstants.GetMaxElementsPerBlock(type);

        int written = 0;
        while (written < count)
        {
            // For example, with a per-block limit of 1000, count 2500 is written as blocks of
            // 1000, 1000 and 500 elements.
            int blockCount = Math.Min(maxPerBlock, count - written);
            int blockBytes = blockCount * elementSize;

            WriteBigEndianInt32(blockBytes);

            for (int i = 0; i < blockCount; i++)
            {
                writeElement(written + i);
            }

            // The trailing count repeats the leading one, which the reader checks for every block.
            WriteBigEndianInt32(blockBytes);

            written += blockCount;
        }

        // Flushing after each array means everything written so far is on disk before the next
        // call.
        Flush();
    }

    private void WriteBigEndianInt32(int value)
    {
        Span<byte> bytes = stackalloc byte[4];
        // BinaryPrimitives fixes the byte order, so the output is big-endian on any host.
        BinaryPrimitives.WriteInt32BigEndian(bytes, value);
        _writer.Write(bytes);
    }

    private void WriteBigEndianUInt32(uint value)
    {
        Span<byte> bytes = stackalloc byte[4];
        BinaryPrimitives.WriteUInt32BigEndian(bytes, value);
        _writer.Write(bytes);
    }

    private void WriteBigEndianSingle(float value)
    {
        Span<byte> bytes = stackalloc byte[4];
        BinaryPrimitives.WriteSingleBigEndian(bytes, value);
        _writer.Write(bytes);
    }

    private void WriteBigEndianDouble(double value)
    {
        Span<byte> bytes = stackalloc byte[8];
        BinaryPrimitives.WriteDoubleBigEndian(bytes, value);
        _writer.Write(bytes);
    }

    private void WriteFixedString(string value, int length)
    {
        byte[] bytes = new byte[length];
        // Space padding fills whatever the value does not cover, so "PORO" becomes "PORO    ".
        Array.Fill(bytes, (byte)' ');

        if (!string.IsNullOrEmpty(value))
        {
            byte[] encoded = _encoding.GetBytes(value);
            // Encoded text longer than the field is cut to the field width, e.g. a 10-character
            // keyword keeps its first 8 bytes.
            Buffer.BlockCopy(encoded, 0, bytes, 0, Math.Min(encoded.Length, length));
        }

        _writer.Write(bytes);
    }
}
