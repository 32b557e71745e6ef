namespace Mimebex.Numerics.Optimization;

/// <summary>
/// Where the search proposed to leave its bounds.
/// </summary>
/// <param name="Dimension">The zero-based coordinate that went outside its bounds.</param>
/// <param name="Proposed">The out-of-bounds value the search proposed.</param>
/// <param name="Lower">The lower bound it violated.</param>
/// <param name="Upper">The upper bound it violated.</param>
public readonly record struct BoundExcursion(
    int Dimension,
    double Proposed,
    double Lower,
    double Upper
);
