namespace Mimebex.Engineering.PTA.HorizontalWell;

/// <summary>
/// Reservoir-context selector for the horizontal well model.
/// </summary>
public enum HorizontalWellKind
{
    /// <summary>Horizontal well in an infinite reservoir.</summary>
    InfiniteReservoir,

    /// <summary>Horizontal well in a finite reservoir.</summary>
    FiniteReservoir,
}
