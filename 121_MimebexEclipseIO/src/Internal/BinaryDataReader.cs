/*
 * Reads arrays from Eclipse binary files, where each array is a 24-byte header record followed by
 * zero or more data blocks, each framed by a big-endian byte count before and after its payload.
 * ReadHeader parses one header and records the stream position just after it. Callers can
 * therefore scan headers first and later pass any header to a Read*Array method, which seeks back
 * to that position and decodes blocks until the header's element count is filled. SkipArray moves
 * past the blocks without decoding them, and CalculateDataSize predicts their total byte size from
 * count and type alone.
 */
using System.Buffers.Binary;
using System.Text;
using Mimebex.Eclipse.Common;

namespace Mimebex.Eclipse.IO.Internal;

/// <summary>
/// Reader for Eclipse binary format files using direct record access.
/// </summary>
public sealed class BinaryDataReader : IDisposable
{
    private readonly FileStream _stream;
    private readonly BinaryReader _reader;

    /// <summary>
    /// Creates a new binary data reader.
    /// </summary>
    public BinaryDataReader(string filePath)
    {
        // Register code page encodings so that code page 1251 is available
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

        // Opened for reading only, but read, write and delete sharing let other processes keep
        // writing to or removing the file while it is open here.
        _stream = new FileStream(
            filePath,
            FileMode.Open,
            FileAccess.Read,
            FileShare.ReadWrite | FileShare.Delete);

        // Code page 1251 is single-byte, so ReadChars(8) in ReadFixedString consumes exactly 8
        // bytes; a multi-byte encoding would shift every field that follows a keyword or type
        // code.
        _reader = new BinaryReader(_stream, Encoding.GetEncoding(1251));
    }

    /// <summary>
    /// Whether EOF has been reached (with 24-byte margin for potential header).
    /// </summary>
    public bool IsEof => _stream.Position > _stream.Length - 24;

    /// <summary>
    /// Gets the current position in the stream.
    /// </summary>
    public long Position => _stream.Position;

    /// <summary>
    /// Gets the length of the stream.
    /// </summary>
    public long Length => _stream.Length;

    /// <summary>
    /// Seeks to a specific position.
    /// </summary>
    public void Seek(long position)
    {
        _stream.Seek(position, SeekOrigin.Begin);
    }

    /// <summary>
    /// Reads an array header.
    /// </summary>
    public EclipseArrayHeader ReadHeader()
    {
        // Head marker (should be 16)
        int headMarker = ReadBigEndianInt32();
        // The header payload is 8 keyword bytes, 4 count bytes and 4 type bytes, 16 in all, so any
        // other leading marker means the stream is not positioned at a header.
        if (headMarker != 16)
        {
            // The marker has already been consumed, so subtracting 4 reports where it began.
            throw new InvalidDataException($"Expected header marker {16}, got {headMarker} at position {_stream.Position - 4}");
        }

        // Keyword (8 chars)
        string keyword = ReadFixedString(8).Trim();

        // Count
        int count = ReadBigEndianInt32();

        // Type code (4 chars)
        string typeCode = ReadFixedString(4);

        // Tail marker
        int tailMarker = ReadBigEndianInt32();
        // The trailing marker must repeat the leading one; with both markers the header spans 4 +
        // 16 + 4 = 24 bytes, the same margin IsEof keeps before the end of the stream.
        if (headMarker != tailMarker)
        {
            throw new InvalidDataException($"Header marker mismatch: head={headMarker}, tail={tailMarker}");
        }

        var arrayType = EclipseFormatConstants.ParseTypeCode(typeCode);
        // The element size stored in the header is what SkipArray later divides each block's byte
        // count by.
        int elementSize = EclipseFormatConstants.GetElementSize(arrayType);

        // Taken right after the header, this is where the first data block's leading marker
        // starts; the Read*Array methods and SkipArray seek here, so data can be fetched later in
        // any order.
        long dataPosition = _stream.Position;

        return new EclipseArrayHeader(keyword, count, arrayType, elementSize, dataPosition);
    }

    /// <summary>
    /// Reads an INTE array from the current position.
    /// </summary>
    public int[] ReadInteArray(EclipseArrayHeader header)
    {
        // Seeking first makes the result independent of where earlier reads left the stream; the
        // other Read*Array methods do the same.
        _stream.Seek(header.DataPosition, SeekOrigin.Begin);
        return ReadInteData((int)header.Count);
    }

    /// <summary>
    /// Reads a REAL array from the current position.
    /// </summary>
    public float[] ReadRealArray(EclipseArrayHeader header)
    {
        _stream.Seek(header.DataPosition, SeekOrigin.Begin);
        return ReadRealData((int)header.Count);
    }

    /// <summary>
    /// Reads a DOUB array from the current position.
    /// </summary>
    public double[] ReadDoubArray(EclipseArrayHeader header)
    {
        _stream.Seek(header.DataPosition, SeekOrigin.Begin);
        return ReadDoubData((int)header.Count);
    }

    /// <summary>
    /// Reads a LOGI array from the current position.
    /// </summary>
    public bool[] ReadLogiArray(EclipseArrayHeader header)
    {
        _stream.Seek(header.DataPosition, SeekOrigin.Begin);
        return ReadLogiData((int)header.Count);
    }

    /// <summary>
    /// Reads a CHAR array from the current position.
    /// </summary>
    public string[] ReadCharArray(EclipseArrayHeader header)
    {
        _stream.Seek(header.DataPosition, SeekOrigin.Begin);
        return ReadCharData((int)header.Count);
    }

    /// <summary>
    /// Skips over array data without reading.
    /// </summary>
    public void SkipArray(EclipseArrayHeader header)
    {
        // MESS arrays and empty arrays have no data blocks after their header, so there is nothing
        // to skip.
        if (header.ArrayType == EclipseArrayType.MESS || header.Count == 0)
        {
            return;
        }

        _stream.Seek(header.DataPosition, SeekOrigin.Begin);

        long remainingCount = header.Count;
        int elementSize = header.ElementSize;
        int maxElementsPerBlock = EclipseFormatConstants.GetMaxElementsPerBlock(header.ArrayType);

        while (remainingCount > 0)
        {
            int blockBytes = ReadBigEndianInt32();
            // Jumps over the payload using the leading byte count, leaving the stream at the
            // block's trailing marker.
            _stream.Seek(blockBytes, SeekOrigin.Current);

            int tailBytes = ReadBigEndianInt32();
            if (blockBytes != tailBytes)
            {
                throw new InvalidDataException("Data block marker mismatch during skip");
            }

            // The elements covered by a block come from its byte count, e.g. a 4000-byte block of
            // 4-byte elements reduces the count by 1000.
            remainingCount -= blockBytes / elementSize;
        }
    }

    /// <summary>
    /// Calculates the data size for an array.
    /// </summary>
    public static long CalculateDataSize(long count, EclipseArrayType type)
    {
        // Matches SkipArray and the writer: MESS and empty arrays occupy no bytes after the
        // header.
        if (type == EclipseArrayType.MESS || count == 0)
        {
            return 0;
        }

        int elementSize = EclipseFormatConstants.GetElementSize(type);
        int maxElementsPerBlock = EclipseFormatConstants.GetMaxElementsPerBlock(type);

        // Each block: 4 (head marker) + data + 4 (tail marker)
        long fullBlocks = count / maxElementsPerBlock;
        // For example, with a per-block limit of 1000 and 4-byte elements, count 2500 gives 2 full
        // blocks of 8 + 4000 bytes plus a remainder block of 8 + 500 * 4 bytes, 10032 bytes in
        // all.
        long remainder = count % maxElementsPerBlock;

        // The long casts keep the block byte product from overflowing int for large arrays.
        long size = fullBlocks * (8 + (long)maxElementsPerBlock * elementSize);
        if (remainder > 0)
        {
            size += 8 + remainder * elementSize;
        }

        return size;
    }

    public void Dispose()
    {
        _reader.Dispose();
        _stream.Dispose();
    }

    private int ReadBigEndianInt32()
    {
        int value = _reader.ReadInt32();
        // BinaryReader always reads little-endian, so the bytes are reversed to recover the file's
        // big-endian value; bytes 00 00 00 10 first read as 0x10000000 and become 16.
        return BinaryPrimitives.ReverseEndianness(value);
    }

    private string ReadFixedString(int length)
    {
        return new string(_reader.ReadChars(length));
    }

    /// <summary>
    /// Fills the result across however many blocks the array was split into; each block's element
    /// count comes from its own leading byte count rather than from the header.
    /// </summary>
    private int[] ReadInteData(int count)
    {
        int[] result = new int[count];
        int resultIndex = 0;
        int remaining = count;

        while (remaining > 0)
        {
            int blockBytes = ReadBigEndianInt32();
            int blockCount = blockBytes / 4;

            byte[] buffer = ReadBlock(blockBytes);

            for (int i = 0; i < blockCount; i++)
            {
                int offset = i * 4;
                // Assembles the four bytes most significant first; int shifts wrap, so FF FF FF FE
                // yields -2.
                result[resultIndex++] = (buffer[offset] << 24) |
                                        (buffer[offset + 1] << 16) |
                                        (buffer[offset + 2] << 8) |
                                        buffer[offset + 3];
            }

            int tailBytes = ReadBigEndianInt32();
            // Each block's trailing marker must repeat its leading count, otherwise the block
            // boundaries were misread; the other Read*Data methods check the same way.
            if (blockBytes != tailBytes)
            {
                throw new InvalidDataException($"INTE block marker mismatch: head={blockBytes}, tail={tailBytes}");
            }

            remaining -= blockCount;
        }

        return result;
    }

    private byte[] ReadBlock(int byteCount)
    {
        byte[] buffer = _reader.ReadBytes(byteCount);
        // BinaryReader.ReadBytes returns a shorter array at the end of the stream instead of
        // throwing, so a truncated block is turned into an exception here.
        if (buffer.Length < byteCount)
        {
            throw new EndOfStreamException($"Record ends after {buffer.Length} of {byteCount} bytes");
        }
        return buffer;
    }

    private float[] ReadRealData(int count)
    {
        float[] result = new float[count];
        int resultIndex = 0;
        int remaining = count;

        // One scratch span is reused for every element, so decoding allocates nothing per value.
        Span<byte> element = stackalloc byte[4];

        while (remaining > 0)
        {
            int blockBytes = ReadBigEndianInt32();
            int blockCount = blockBytes / 4;

            byte[] buffer = ReadBlock(blockBytes);

            for (int i = 0; i < blockCount; i++)
            {
                int offset = i * 4;
                // The bytes are copied in reverse so the big-endian float reaches BitConverter
                // least significant byte first.
                element[0] = buffer[offset + 3];
                element[1] = buffer[offset + 2];
                element[2] = buffer[offset + 1];
                element[3] = buffer[offset];
                result[resultIndex++] = BitConverter.ToSingle(element);
            }

            int tailBytes = ReadBigEndianInt32();
            if (blockBytes != tailBytes)
            {
                throw new InvalidDataException($"REAL block marker mismatch: head={blockBytes}, tail={tailBytes}");
            }

            remaining -= blockCount;
        }

        return result;
    }

    private double[] ReadDoubData(int count)
    {
        double[] result = new double[count];
        int resultIndex = 0;
        int remaining = count;

        Span<byte> element = stackalloc byte[8];

        while (remaining > 0)
        {
            int blockBytes = ReadBigEndianInt32();
            int blockCount = blockBytes / 8;

            byte[] buffer = ReadBlock(blockBytes);

            for (int i = 0; i < blockCount; i++)
            {
                int offset = i * 8;
                // Same reversal as for REAL, over the 8 bytes of a double.
                element[0] = buffer[offset + 7];
                element[1] = buffer[offset + 6];
                element[2] = buffer[offset + 5];
                element[3] = buffer[offset + 4];
                element[4] = buffer[offset + 3];
                element[5] = buffer[offset + 2];
                element[6] = buffer[offset + 1];
                element[7] = buffer[offset];
                result[resultIndex++] = BitConverter.ToDouble(element);
            }

            int tailBytes = ReadBigEndianInt32();
            if (blockBytes != tailBytes)
            {
                throw new InvalidDataException($"DOUB block marker mismatch: head={blockBytes}, tail={tailBytes}");
            }

            remaining -= blockCount;
        }

        return result;
    }

    private bool[] ReadLogiData(int count)
    {
        bool[] result = new bool[count];
        int resultIndex = 0;
        int remaining = count;

        while (remaining > 0)
        {
            int blockBytes = ReadBigEndianInt32();
            int blockCount = blockBytes / 4;

            byte[] buffer = ReadBlock(blockBytes);

            for (int i = 0; i < blockCount; i++)
            {
                int offset = i * 4;
                uint logical = ((uint)buffer[offset] << 24) |
                               ((uint)buffer[offset + 1] << 16) |
                               ((uint)buffer[offset + 2] << 8) |
                               buffer[offset + 3];

                // Only the two patterns FF FF FF FF and 01 00 00 00 mean true; any other word,
                // including 00 00 00 01, reads as false.
                result[resultIndex++] = logical is 0xFFFFFFFFu or 0x01000000u;
            }

            int tailBytes = ReadBigEndianInt32();
            if (blockBytes != tailBytes)
            {
                throw new InvalidDataException($"LOGI block marker mismatch: head={blockBytes}, tail={tailBytes}");
            }

            remaining -= blockCount;
        }

        return result;
    }

    private string[] ReadCharData(int count)
    {
        string[] result = new string[count];
        int resultIndex = 0;
        int remaining = count;

        while (remaining > 0)
        {
            int blockBytes = ReadBigEndianInt32();
            // CHAR elements are fixed 8-byte fields, so a 64-byte block holds 8 strings.
            int blockCount = blockBytes / 8;

            byte[] buffer = ReadBlock(blockBytes);

            for (int i = 0; i < blockCount; i++)
            {
                int offset = i * 8;
                // Trimming drops the space padding the writer adds, so "PORO    " comes back as
                // "PORO".
                result[resultIndex++] = Encoding.ASCII.GetString(buffer, offset, 8).Trim();
            }

            int tailBytes = ReadBigEndianInt32();
            if (blockBytes != tailBytes)
            {
                throw new InvalidDataException($"CHAR block marker mismatch: head={blockBytes}, tail={tailBytes}");
            }

            remaining -= blockCount;
        }

        return result;
    }
}
