namespace Mimebex.Engineering.Thermodynamics.LabMatch;

/// <summary>A matched observation: what the lab said and what we predicted.</summary>
/// <param name="Experiment">The experiment the observation came from.</param>
/// <param name="Property">The property that was observed.</param>
/// <param name="Pressure">Where the observation was made, bara.</param>
/// <param name="Measured">The lab value.</param>
/// <param name="Calculated">The model's prediction at the same conditions.</param>
/// <param name="Weight">How hard the error counts in the regression.</param>
public readonly record struct Residual(
    string Experiment, string Property, double Pressure,
    double Measured, double Calculated, double Weight)
{
    /// <summary>
    /// The error in measurement units: <paramref name="Calculated"/> minus
    /// <paramref name="Measured"/>. Negative means the model reads below the lab.
    /// </summary>
    public double Absolute => Calculated - Measured;

    /// <summary>
    /// The fractional error, <see cref="Absolute"/> over <paramref name="Measured"/>
    /// (<c>dV/V</c>, <c>dRs/Rs</c>, <c>dZ/Z</c>). NaN when the measured value is zero.
    /// </summary>
    public double Relative => Measured != 0.0 ? Absolute / Measured : double.NaN;
}
