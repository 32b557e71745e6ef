using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.SCAL.CapillaryPressure;


/// <summary>
/// Defines the contract for Capillary Pressure curves (Pc = f(Sw)).
/// </summary>
public abstract class BaseCapillaryPressure: ICapillaryPressureCurve
{
    /// <summary>
    /// Calculates Capillary Pressure (Pc) in psi for a given Wetting Phase Saturation (Sw).
    /// </summary>
    /// <param name="Sw">Wetting Phase Saturation (Fraction 0-1).</param>
    /// <returns>Capillary Pressure (psi).</returns>
    public abstract double Pc(double Sw);

    /// <summary>
    /// The Impliment Cap press instance needs to track the Swi to create a normalized S
    /// at the boundaries. This impacts some of the regression equations
    /// </summary>
    protected double Swi { get; }

    /// <summary>
    /// This defaults to 1.0, and the table curve passes its largest saturation.
    /// </summary>
    protected double SwMax { get; }


    /// <summary>
    /// Initializes a new instance of <see cref="BaseCapillaryPressure"/>.
    /// </summary>
    /// <param name="Swi">Connate (Minimum) Wetting Phase Saturation.</param>
    protected BaseCapillaryPressure(double Swi, double SwMax=1.0)
    {
        SaturationBounds.Any.Validate(Swi, nameof(Swi));
        SaturationBounds.Any.Validate(SwMax, nameof(SwMax));

        // This keeps the normalisation divisor SwMax - Swi above zero; with Swi 0.2 and SwMax 1.0,
        // Sw 0.6 normalises to 0.5.
        if (Swi >= SwMax)
            throw new ArgumentException("Swi must be less than SwMax");

        this.Swi = Swi;
        this.SwMax = SwMax;

    }

    /// <summary>
    /// Validates that the requested Sw is within the Swi/SwMax bounds.
    /// </summary>
    protected void ValidateSw(double Sw)
    {
        // The 1e-9 margin admits round-off just outside Swi..SwMax, and NormalizeSaturation then
        // clamps it to 0 or 1.
        if (Sw < Swi - 1e-9 || Sw > SwMax + 1e-9)
        {
            throw new ArgumentOutOfRangeException(nameof(Sw), Sw,
                $"{nameof(Sw)} must be between {Swi} and {SwMax}");
        }
    }

    /// <summary>
    /// Normalizes Sw between 0 and 1 relative to the curve's bounds.
    /// </summary>
    protected double NormalizeSaturation(double Sw) =>
        Math.Clamp((Sw - Swi) / (SwMax - Swi), 0, 1);

    /// <summary>
    /// The explicit implementation exposes the protected bounds only through
    /// ICapillaryPressureCurve, which SaturationHeight reads.
    /// </summary>
    double ICapillaryPressureCurve.Swi => Swi;

    double ICapillaryPressureCurve.SwMax => SwMax;
}
