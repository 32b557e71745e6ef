namespace Mimebex.Engineering.Thermodynamics.Helmholtz;

/// <summary>
/// Thrown when a composition names a component the Helmholtz model has no parameters for.
/// </summary>
public sealed class ComponentNotInModelException(
    string componentName,
    string modelName,
    IEnumerable<string> covered)
    : ArgumentException($"{modelName} has no parameters for {componentName}; it covers " +
        $"{string.Join(", ", covered)}.")
{
    /// <summary>The component the composition asked for.</summary>
    public string ComponentName { get; } = componentName;

    /// <summary>The model that was asked.</summary>
    public string ModelName { get; } = modelName;
}
