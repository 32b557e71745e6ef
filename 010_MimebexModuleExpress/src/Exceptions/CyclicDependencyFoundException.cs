namespace Mimebex.ModuleExpress.Exceptions;

/// <summary>
/// Exception thrown when circular dependencies are detected between modules.
/// This indicates that two or more modules cannot be loaded because they depend on each other.
/// </summary>
public class CyclicDependencyFoundException : ModularityException
{
    /// <summary>
    /// Initializes a new instance of the <see cref="CyclicDependencyFoundException"/> class.
    /// </summary>
    /// <param name="cyclePath">The path of the dependency cycle.</param>
    public CyclicDependencyFoundException(IReadOnlyList<string> cyclePath)
        : base($"Circular dependency detected: {string.Join(" → ", cyclePath)}")
    {
        // The reference is stored as given, but Message was formatted from it at construction. For
        // [A, B, A] the message reads "Circular dependency detected: A → B → A". A null path
        // throws from string.Join.
        CyclePath = cyclePath;
    }

    /// <summary>
    /// Gets the path of the dependency cycle (e.g., A → B → C → A).
    /// </summary>
    public IReadOnlyList<string> CyclePath { get; }
}
