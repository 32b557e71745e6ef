namespace Mimebex.Engineering.Process.Fluids;

/// <summary>
/// Where a fluid's volume shifts came from.
/// </summary>
public enum VolumeShiftKind
    {
    /// <summary>
    /// Every shift is zero and the flash's raw output is the reported output.
    /// </summary>
    None = 0,

    /// <summary>
    /// Péneloux shifts.
    /// </summary>
    Peneloux = 1,

    /// <summary>
    /// Jhaveri and Youngren shifts.
    /// </summary>
    JhaveriYoungren = 2,

    /// <summary>
    /// The caller supplied every shift.
    /// </summary>
    Explicit = 3,
    }
