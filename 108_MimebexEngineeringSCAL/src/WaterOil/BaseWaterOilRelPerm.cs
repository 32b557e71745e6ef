using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.SCAL.WaterOil;

/// <summary>
/// Base class for water-oil relative permeability correlations that contains the
/// connate water saturation (Swi) and irreducible oil saturation (Sorw), and
/// provides the shared saturation validation and clamping helpers used by every
/// water-oil correlation.
/// </summary>
public abstract class BaseWaterOilRelPerm
{
    /// <summary>
    /// The parameters share their names with the properties, hence the this. qualification below.
    /// </summary>
    protected BaseWaterOilRelPerm(double Swi, double Sorw)
    {
        SaturationBounds.Any.Validate(Swi, nameof(Swi));
        SaturationBounds.Any.Validate(Sorw, nameof(Sorw));

        // Requiring Swi + Sorw < 1 keeps the mobile span 1 − Swi − Sorw positive, and every
        // correlation divides by that span. For example, 0.2 + 0.3 leaves a span of 0.5.
        if (Swi + Sorw >= 1.0)
            throw new ArgumentException("Swi + Sorw must be less than 1.0");

        this.Swi  = Swi;
        this.Sorw = Sorw;
    }

    protected double Swi { get; }
    protected double Sorw { get; }

    public abstract double Krw(double Sw);

    public abstract double Krow(double Sw);

    protected void ValidateSw(double Sw)
    {
        double swMax = 1.0 - Sorw; // Maximum water saturation is 1 - Sorw

        if (Sw < Swi - SaturationRange.EndpointTolerance || Sw > swMax + SaturationRange.EndpointTolerance)
            throw new ArgumentOutOfRangeException(nameof(Sw), Sw, $"{nameof(Sw)} must be between {Swi} and {swMax}");
    }

    /// <summary>
    /// Clamps a saturation to the <c>[Swi, 1 - Sorw]</c> band that every
    /// water-oil correlation interpolates within, mapping an endpoint that is
    /// off by no more than the tolerance (<c>Swi - δ</c> or <c>1 - Sorw + δ</c>)
    /// back onto the endpoint.
    /// </summary>
    protected double ClampSw(double Sw)
    {
        // Validation runs first, so only overshoots within the tolerance are pulled back onto an
        // endpoint. Larger ones throw instead of being clamped silently.
        ValidateSw(Sw);
        return Math.Clamp(Sw, Swi, 1.0 - Sorw);
    }
}
