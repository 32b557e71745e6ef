namespace Mimebex.Numerics.Interpolation;

/// <summary>
/// Extrapolation mode for values outside the data table range.
/// </summary>
public enum ExtrapolationMode
{
    /// <summary>
    /// Linear extrapolation based on the last data segment.
    /// </summary>
    Linear,

    /// <summary>
    /// Constant extrapolation — returns the nearest endpoint value.
    /// </summary>
    Constant,

    /// <summary>
    /// Throw an exception if the query is outside the table range.
    /// </summary>
    Throw,

    /// <summary>
    /// Returns double.NaN for values outside the table range.
    /// </summary>
    NaN
}
