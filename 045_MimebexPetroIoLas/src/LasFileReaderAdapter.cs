namespace Mimebex.Petro.Io.Las;

/// <summary>
/// Instance adapter over <see cref="LasFileReader"/> exposing the static
/// <see cref="LasFileReader.Read(string)"/> and
/// <see cref="LasFileReader.Read(System.IO.Stream,System.Text.Encoding)"/>
/// methods through the <see cref="ILasFileReader"/> interface for testing.
/// </summary>
public sealed class LasFileReaderAdapter : ILasFileReader
{
    /// <inheritdoc />
    public LasFile Read( string filePath ) => LasFileReader.Read( filePath );

    /// <inheritdoc />
    public LasFile Read( System.IO.Stream stream, System.Text.Encoding encoding = null ) => LasFileReader.Read( stream, encoding );
}
