namespace Mimebex.Engineering.Process.Specs;

/// <summary>A set spec could not read a source, or its manipulated write failed.</summary>
public sealed class SetSourceException : Exception
{
    /// <summary>
    /// The arguments are checked only after the base call, so a blank set name or message throws
    /// ArgumentException and no exception object is returned.
    /// </summary>
    public SetSourceException(string setName, string message) : base(message)
    {
        if (string.IsNullOrWhiteSpace(setName))
            throw new ArgumentException("A set failure needs the set name.", nameof(setName));
        if (string.IsNullOrWhiteSpace(message))
            throw new ArgumentException("A set failure needs a message.", nameof(message));

        SetName = setName;
    }

    public string SetName { get; }
}
