namespace Mimebex.Calc.Core;

/// <summary>
/// Vertical is this enum's default value because it is the first member and equals zero.
/// </summary>
public enum CalcSpillOrientation
{
    Vertical,
    Horizontal
}

/// <summary>
/// Describes how a formula's evaluated range result should be written to the worksheet.
/// </summary>
public enum CalcArrayBehaviour
{
    /// <summary>Write the formula once at its origin — no dynamic array spill.</summary>
    None,

    /// <summary>
    /// First argument of the function is a range; expand that argument to the same shape as its normalised
    /// reference and write the formula to every cell in the spill anchored at the origin.
    /// </summary>
    FirstArgCouldBeARange
}
