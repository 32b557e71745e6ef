using Mimebex.Engineering.Thermodynamics.Flash;

namespace Mimebex.Engineering.Process;

/// <summary>A unit operation failed, naming the unit and the port the failure is reported against.</summary>
public sealed class UnitOperationException : Exception
{
    /// <exception cref="ArgumentException"><paramref name="unitName"/> is null, empty or whitespace.</exception>
    public UnitOperationException(string unitName, string? port, string message, Exception? inner = null)
        : base(message, inner)
    {
        // Checked only after the base constructor has run. A blank name makes this constructor
        // throw ArgumentException, so no exception with an empty unit name is ever created.
        if (string.IsNullOrWhiteSpace(unitName))
        {
            throw new ArgumentException("A unit failure needs the unit's name.", nameof(unitName));
        }

        UnitName = unitName;
        // Null is allowed here for a failure that belongs to no single port.
        Port = port;
    }

    /// <summary>The failing unit's name.</summary>
    public string UnitName { get; }

    /// <summary>The port the failure is reported against.</summary>
    public string? Port { get; }

    /// <summary>Wraps a flash that did not converge on <paramref name="port"/>.</summary>
    /// <exception cref="ArgumentException"><paramref name="port"/> is null, empty or whitespace.</exception>
    /// <exception cref="ArgumentNullException"><paramref name="inner"/> is null.</exception>
    public static UnitOperationException FlashFailed(string unitName, string port, FlashSpecNotConvergedException inner)
    {
        // Unlike the constructor, this path demands a port. The unit name is checked by the
        // constructor it calls.
        ArgumentException.ThrowIfNullOrWhiteSpace(port);
        ArgumentNullException.ThrowIfNull(inner);

        // The failed specification goes into the message, and the flash exception is kept as the
        // inner exception.
        return new UnitOperationException(unitName, port, $"{unitName} flash on port '{port}' did not converge ({inner.Spec}).", inner);
    }
}
