namespace Mimebex.Engineering.Thermodynamics.Models;

/// <summary>
/// Which root of a vapour-fraction (saturation) specification a result lies on, by the free
/// variable (T or P): <see cref="Upper"/> is the highest root, <see cref="Lower"/> the lowest and
/// <see cref="Middle"/> any between; <see cref="Single"/> when there is only one.
/// </summary>
public enum SaturationBranch
{
    /// <summary>No branch known or chosen.</summary>
    Unknown,

    /// <summary>A specification with no branch chosen: answered only when exactly one root exists.</summary>
    Auto = Unknown,

    Single,
    Upper,
    Middle,
    Lower,
}
