using Mimebex.Eclipse.IO.Internal;

namespace Mimebex.Eclipse.IO;

/// <summary>
/// Random access to the arrays of one ECLIPSE file, binary or formatted (told apart by the first
/// byte: a binary file opens with the big-endian header marker 16). The headers are scanned once
/// on opening; arrays are read on demand and kept until <see cref="ClearCache"/>. A file whose
/// scan stops on a cut-off or malformed record is <see cref="IsTruncated"/>, and its headers up to
/// that record stay readable.
/// </summary>
public sealed class EclipseFileReader : IDisposable
{
    private readonly List<EclipseArrayHeader> _headers = [];
    private readonly Dictionary<int, Array> _cache = [];
    private BinaryDataReader? _binary;
    private FormattedDataReader? _text;

    public EclipseFileReader(string filePath)
    {
        FilePath = filePath;
        IsFormatted = FirstByte(filePath) is not (0 or -1);
        try
        {
            ScanHeaders();
        }
        catch
        {
            Dispose();
            throw;
        }
    }

    public string FilePath { get; }

    public bool IsFormatted { get; }

    /// <summary>True when the header scan ended on a record cut off or malformed.</summary>
    public bool IsTruncated { get; private set; }

    public IReadOnlyList<EclipseArrayHeader> Headers => _headers;

    /// <summary>The headers whose arrays are cached, in file order.</summary>
    public IReadOnlyList<EclipseArrayHeader> CachedArrays => [.. _cache.Keys.Order().Select(i => _headers[i])];

    public bool HasOpenStream => _binary != null || _text != null;

    public bool HasKeyword(string keyword) => _headers.Any(h => h.Keyword == keyword);

    public int CountKeyword(string keyword) => _headers.Count(h => h.Keyword == keyword);

    /// <summary>The header indexes of <paramref name="keyword"/>, in file order.</summary>
    public IEnumerable<int> FindKeyword(string keyword) =>
        Enumerable.Range(0, _headers.Count).Where(i => _headers[i].Keyword == keyword);

    public int[] GetInteArray(int index) => Get(index, EclipseArrayType.INTE, h => _binary?.ReadInteArray(h) ?? _text!.ReadInteArray(h));

    public float[] GetRealArray(int index) => Get(index, EclipseArrayType.REAL, h => _binary?.ReadRealArray(h) ?? _text!.ReadRealArray(h));

    public double[] GetDoubArray(int index) => Get(index, EclipseArrayType.DOUB, h => _binary?.ReadDoubArray(h) ?? _text!.ReadDoubArray(h));

    public string[] GetCharArray(int index) => Get(index, EclipseArrayType.CHAR, h => _binary?.ReadCharArray(h) ?? _text!.ReadCharArray(h));

    /// <summary>The <paramref name="index"/>-th occurrence (0-based) of <paramref name="keyword"/>.</summary>
    public int[] GetInteArray(string keyword, int index) => GetInteArray(IndexOf(keyword, index));

    public float[] GetRealArray(string keyword, int index) => GetRealArray(IndexOf(keyword, index));

    public double[] GetDoubArray(string keyword, int index) => GetDoubArray(IndexOf(keyword, index));

    public string[] GetCharArray(string keyword, int index) => GetCharArray(IndexOf(keyword, index));

    public void ClearCache() => _cache.Clear();

    /// <summary>Closes the file; the next array read opens it again.</summary>
    public void ReleaseStreams()
    {
        _binary?.Dispose();
        _text?.Dispose();
        _binary = null;
        _text = null;
    }

    public void Dispose()
    {
        ReleaseStreams();
        _cache.Clear();
    }

    private T[] Get<T>(int index, EclipseArrayType type, Func<EclipseArrayHeader, T[]> read)
    {
        var header = _headers[index];
        if (header.ArrayType != type)
        {
            throw new InvalidDataException($"'{header.Keyword}' holds {header.ArrayType}, not {type}");
        }

        if (_cache.TryGetValue(index, out var cached))
        {
            return (T[])cached;
        }

        EnsureOpen();
        var values = read(header);
        _cache[index] = values;
        return values;
    }

    private int IndexOf(string keyword, int occurrence)
    {
        var index = FindKeyword(keyword).Skip(occurrence).DefaultIfEmpty(-1).First();
        return index >= 0
            ? index
            : throw new KeyNotFoundException($"Keyword '{keyword}' (occurrence {occurrence}) not found in {Path.GetFileName(FilePath)}");
    }

    private void EnsureOpen()
    {
        if (HasOpenStream)
        {
            return;
        }

        if (IsFormatted)
        {
            _text = new FormattedDataReader(FilePath);
        }
        else
        {
            _binary = new BinaryDataReader(FilePath);
        }
    }

    private void ScanHeaders()
    {
        EnsureOpen();
        while (!(_binary?.IsEof ?? _text!.IsEof))
        {
            try
            {
                var header = _binary?.ReadHeader() ?? _text!.ReadHeader();
                _headers.Add(header);
                if (_binary != null)
                {
                    _binary.SkipArray(header);
                }
                else
                {
                    _text!.SkipArray(header);
                }
            }
            catch (Exception ex) when (ex is IOException or InvalidDataException)
            {
                IsTruncated = true;
                return;
            }
        }

        // Binary EOF leaves up to 23 bytes unread: any left over are a cut-off header.
        IsTruncated = _binary != null && _binary.Position != _binary.Length;
    }

    private static int FirstByte(string filePath)
    {
        using var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
        return stream.ReadByte();
    }
}
