namespace Mimebex.Engineering.Core.Exceptions;

/// <summary>
/// Exception thrown when a calculation operation violates physics constraints,
/// such as invalid saturation ranges, negative temperatures, or other physical limitations.
/// </summary>
public class PhysicsConstraintException : Exception
{
    /// <summary>
    /// Initializes a new instance of the <see cref="PhysicsConstraintException"/> class.
    /// </summary>
    /// <param name="message">The error message that describes the constraint violation.</param>
    public PhysicsConstraintException(string message) : base(message)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="PhysicsConstraintException"/> class.
    /// </summary>
    /// <param name="message">The error message that describes the constraint violation.</param>
    /// <param name="innerException">The inner exception.</param>
    public PhysicsConstraintException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
