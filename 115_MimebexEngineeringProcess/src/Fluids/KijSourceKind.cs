namespace Mimebex.Engineering.Process.Fluids;

/// <summary>
/// Where a fluid's binary interaction parameters came from.
/// </summary>
public enum KijSourceKind
    {
    /// <summary>
    /// From a correlation, not from measured data.
    /// </summary>
    Estimated = 0,

    /// <summary>
    /// <c>k_ij = 0</c> for every pair, because no correlation was asked for. This is
    /// unspecified, not a measured zero.
    /// </summary>
    Zero = 1,

    /// <summary>
    /// The caller supplied the matrix.
    /// </summary>
    Supplied = 2,
    }
