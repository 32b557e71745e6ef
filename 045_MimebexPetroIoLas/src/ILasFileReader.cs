namespace Mimebex.Petro.Io.Las;

/// <summary>
/// Abstraction over reading LAS (Log ASCII Standard) files so callers can be
/// unit-tested with an in-memory stream or a test double.
/// </summary>
public interface ILasFileReader
{
    /// <summary>
    /// Reads a LAS file from disk.
    /// </summary>
    /// <param name="filePath">Path to the .las file. Must exist and be readable.</param>
    /// <exception cref="System.IO.FileNotFoundException">The file at <paramref name="filePath"/> does not exist.</exception>
    /// <exception cref="System.UnauthorizedAccessException">The file or directory cannot be accessed.</exception>
    LasFile Read( string filePath );

    /// <summary>
    /// Reads a LAS file from an already-opened stream. The stream is left open
    /// (leave-open semantics).
    /// </summary>
    /// <param name="stream">
    /// The stream to read from, positioned at 0. Must not be null.</param>
    /// <param name="encoding">
    /// Optional encoding override; defaults to UTF-8.</param>
    /// <exception cref="System.NotSupportedException">The stream does not support reading.</exception>
    /// <exception cref="System.ObjectDisposedException">The stream is closed or disposed.</exception>
    LasFile Read( System.IO.Stream stream, System.Text.Encoding encoding = null );
}
