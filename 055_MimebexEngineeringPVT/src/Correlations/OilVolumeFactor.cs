using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.PVT.Correlations;

/// <summary>
/// Oil formation volume factor correlations for saturated and undersaturated oil. Each entry validates
/// its inputs before computing and re-validates the result so out-of-envelope arguments are rejected.
/// </summary>
public static class OilVolumeFactor
{
    /// <summary>
    /// Computes the undersaturated oil formation volume factor in res bbl per stock-tank barrel.
    /// </summary>
    /// <param name="Bob">Bubble-point oil volume factor.</param>
    /// <param name="Co">Oil compressibility above the bubble point.</param>
    /// <param name="Pb">Bubble-point pressure.</param>
    /// <param name="P">Pressure of interest above the bubble point.</param>
    /// <returns>Undersaturated oil volume factor.</returns>
    public static VolumeFactor UnderSaturated(VolumeFactor Bob, Compressibility Co, Pressure Pb, Pressure P)
    {
        FvfBounds.Oil.Validate(Bob.BblPerStb, "Bob.BblPerStb");
        CompressibilityBounds.Oil.Validate(Co.PerPsi(), "Co.PerPsi()");
        PressureBounds.BubblePoint.Validate(Pb, nameof(Pb));
        // The check is strict, so P equal to Pb is rejected and this path never returns Bob
        // unchanged. Pb is validated first, so the comparison is against an in-range value.
        Validate.That(P.Psi, "P.Psi").IsGreaterThan(Pb.Psi);

        // Pb - P is negative here, so Bo always comes out below Bob. Example: Bob 1.3, Co 1e-5
        // /psi and P 1000 psi above Pb give 1.3 × e^-0.01, about 1.287.
        double Bo = Bob.BblPerStb * Math.Exp(Co.PerPsi() * (Pb.Psi - P.Psi));
        FvfBounds.Oil.Validate(Bo, nameof(Bo));
        return VolumeFactor.FromBblPerStb(Bo);
    }

    /// <summary>
    /// Computes saturated oil volume factor using Standing (1947).
    /// </summary>
    /// <param name="SGgas">Gas specific gravity.</param>
    /// <param name="SGoilAPI">Stock-tank oil API gravity.</param>
    /// <param name="Rso">Solution gas-oil ratio.</param>
    /// <param name="T">Temperature.</param>
    /// <returns>Saturated oil volume factor.</returns>
    public static VolumeFactor SaturatedByStanding1947(GasSpecificGravity SGgas , ApiGravity SGoilAPI , SolutionRelation Rso , Temperature T)
    {
        ValidateOilInputs(SGgas , SGoilAPI , Rso , T);

        // This converts API gravity to oil specific gravity. For example, 35 API gives 141.5 /
        // 166.5, about 0.850.
        double SGo = 141.5 / ( 131.5 + SGoilAPI.Dmnl );
        double F = (Rso.ScfPerStb * Math.Sqrt(SGgas.Dmnl / SGo)) + (1.25 * T.DegF);
        // Example: Rs 500, gas gravity 0.75, 35 API and 200 °F give F ≈ 720, and Bo ≈ 0.972 +
        // 0.000147 × 2275 ≈ 1.306.
        double Bo = 0.972 + .000147 * Math.Pow(F , 1.175);

        FvfBounds.Oil.Validate(Bo , nameof(Bo));
        return VolumeFactor.FromBblPerStb(Bo);
    }

    /// <summary>
    /// Computes saturated oil volume factor using Standing (1981).
    /// </summary>
    /// <param name="SGgas">Gas specific gravity.</param>
    /// <param name="SGoilAPI">Stock-tank oil API gravity.</param>
    /// <param name="Rso">Solution gas-oil ratio.</param>
    /// <param name="T">Temperature.</param>
    /// <returns>Saturated oil volume factor.</returns>
    public static VolumeFactor SaturatedByStanding1981(GasSpecificGravity SGgas , ApiGravity SGoilAPI , SolutionRelation Rso , Temperature T)
    {
        ValidateOilInputs(SGgas , SGoilAPI , Rso , T);

        double SGo = 141.5 / ( 131.5 + SGoilAPI.Dmnl );
        double F = (Rso.ScfPerStb * Math.Sqrt(SGgas.Dmnl / SGo)) + (1.25 * T.DegF);
        // F is the same as in the 1947 form; only the constant, the coefficient and the exponent
        // differ.
        double Bo = 0.9759 + .00012 * Math.Pow(F , 1.2);

        FvfBounds.Oil.Validate(Bo , nameof(Bo));
        return VolumeFactor.FromBblPerStb(Bo);
    }

    /// <summary>
    /// Computes saturated oil volume factor using Vasquez and Beggs (1980).
    /// </summary>
    /// <param name="SGgas">Gas specific gravity.</param>
    /// <param name="SGoilAPI">Stock-tank oil API gravity.</param>
    /// <param name="Rso">Solution gas-oil ratio.</param>
    /// <param name="T">Temperature.</param>
    /// <returns>Saturated oil volume factor.</returns>
    public static VolumeFactor SaturatedByVasquezBeggs1980(GasSpecificGravity SGgas , ApiGravity SGoilAPI , SolutionRelation Rso , Temperature T)
    {
        ValidateOilInputs(SGgas , SGoilAPI , Rso , T);

        double C1 = 0.0004677;
        double C2 = 0.00001751;
        double C3 = -0.00000001811;

        // Only API strictly above 30 switches coefficient sets, so exactly 30 API keeps the first
        // set with its negative C3.
        if (SGoilAPI.Dmnl > 30)
        {
            C1 = 0.0004670;
            C2 = 0.00001100;
            C3 = 0.000000001337;
        }

        // T - 60 measures temperature above 60 °F. At 60 °F only the C1 term remains, and Bo = 1 +
        // C1·Rs.
        double Bo = 1 + ( C1 * Rso.ScfPerStb ) + ( C2 * ( T.DegF - 60 ) * ( SGoilAPI.Dmnl / SGgas.Dmnl ) ) + ( C3 * Rso.ScfPerStb * ( T.DegF - 60 ) * ( SGoilAPI.Dmnl / SGgas.Dmnl ) );
        FvfBounds.Oil.Validate(Bo , nameof(Bo));
        return VolumeFactor.FromBblPerStb(Bo);
    }

    /// <summary>
    /// Computes Glaso oil volume factor from gas specific gravity, oil gravity, gas-oil ratio, and temperature.
    /// </summary>
    /// <param name="SGgas">Gas specific gravity.</param>
    /// <param name="SGoilAPI">Stock-tank oil API gravity.</param>
    /// <param name="Rso">Solution gas-oil ratio.</param>
    /// <param name="T">Temperature.</param>
    /// <returns>Saturated oil volume factor.</returns>
    public static VolumeFactor SaturatedByGlaso1980(GasSpecificGravity SGgas , ApiGravity SGoilAPI , SolutionRelation Rso , Temperature T)
    {
        ValidateOilInputs(SGgas , SGoilAPI , Rso , T);

        double SGo = 141.5 / ( 131.5 + SGoilAPI.Dmnl );

        //Get Correction factor (F)
        double F = Rso.ScfPerStb * Math.Pow(SGgas.Dmnl / SGo , 0.526) + 0.968 * T.DegF;
        //Get Exponent (Y)
        double Y = (-6.58511) + 2.91329 * Math.Log10(F) - 0.27683 * Math.Log10(F) * Math.Log10(F);
        //Get Bob
        double Bo = 1.0 + Math.Pow(10 , Y);

        FvfBounds.Oil.Validate(Bo , nameof(Bo));
        return VolumeFactor.FromBblPerStb(Bo);
    }

    /// <summary>
    /// Computes Al-Marhoun oil volume factor from gas specific gravity, oil gravity, gas-oil ratio, and temperature.
    /// </summary>
    /// <param name="SGgas">Gas specific gravity.</param>
    /// <param name="SGoilAPI">Stock-tank oil API gravity.</param>
    /// <param name="Rso">Solution gas-oil ratio.</param>
    /// <param name="T">Temperature.</param>
    /// <returns>Saturated oil volume factor.</returns>
    public static VolumeFactor SaturatedByAlMarhoun1988(GasSpecificGravity SGgas , ApiGravity SGoilAPI , SolutionRelation Rso , Temperature T)
    {
        ValidateOilInputs(SGgas , SGoilAPI , Rso , T);

        double a = 0.74239;
        double b = 0.323294;
        double c = -1.20204;
        // oAPI holds the oil specific gravity computed from API, the same quantity named SGo in
        // the other methods.
        double oAPI = 141.5 / ( 131.5 + SGoilAPI.Dmnl );
        double F = Math.Pow(Rso.ScfPerStb , a) * Math.Pow(SGgas.Dmnl , b) * Math.Pow((oAPI) , c);

        // T + 460 converts °F to Rankine, unlike the other forms here, which use °F directly.
        double Bo = .497069 + .000862963 * ( T.DegF + 460 ) + .00182594 * F + .00000318099 * F * F;
        FvfBounds.Oil.Validate(Bo , nameof(Bo));
        return VolumeFactor.FromBblPerStb(Bo);
    }

    /// <summary>
    /// Computes Petrosky and Farshad oil volume factor from gas specific gravity, oil gravity, gas-oil ratio, and temperature.
    /// </summary>
    /// <param name="SGgas">Gas specific gravity.</param>
    /// <param name="SGoilAPI">Stock-tank oil API gravity.</param>
    /// <param name="Rso">Solution gas-oil ratio.</param>
    /// <param name="T">Temperature.</param>
    /// <returns>Saturated oil volume factor.</returns>
    public static VolumeFactor SaturatedByPetrosky1990(GasSpecificGravity SGgas , ApiGravity SGoilAPI , SolutionRelation Rso , Temperature T)
    {
        ValidateOilInputs(SGgas , SGoilAPI , Rso , T);

        double SGo = 141.5 / ( 131.5 + SGoilAPI.Dmnl );

        //Get Correction factor (F)
        double F = Math.Pow(Rso.ScfPerStb , 0.3738) * ( Math.Pow(SGgas.Dmnl , 0.2914) / Math.Pow(SGo , 0.6265) ) + 0.24626 * Math.Pow(T.DegF , 0.5371);

        //Get Bob
        double Bo = 1.0113 + 0.000072046 * Math.Pow(F , 3.0936);

        FvfBounds.Oil.Validate(Bo , nameof(Bo));
        return VolumeFactor.FromBblPerStb(Bo);
    }

    /// <summary>
    /// Computes Dindoruk and Christman oil volume factor from gas specific gravity, oil gravity, gas-oil ratio, and temperature.
    /// </summary>
    /// <param name="SGgas">Gas specific gravity.</param>
    /// <param name="SGoilAPI">Stock-tank oil API gravity.</param>
    /// <param name="Rso">Solution gas-oil ratio.</param>
    /// <param name="T">Temperature.</param>
    /// <returns>Saturated oil volume factor.</returns>
    public static VolumeFactor SaturatedByDindorukChristman2001(GasSpecificGravity SGgas , ApiGravity SGoilAPI , SolutionRelation Rso , Temperature T)
    {
        ValidateOilInputs(SGgas , SGoilAPI , Rso , T);

        double n = 2.510755;
        double o = -4.852538;
        double p = 11.835;
        double q = 136542.8;
        double r = 2.25288;
        double s = 10.0719;
        double u = 0.4450849;
        double w = 5.352624;
        double y = -0.6309052;
        double z = 0.9000749;
        double ai = 0.9871766;
        double aj = 0.0007865146;
        double aq = 0.000002689173;
        double ak = 0.00001100001;

        double SGo = 141.5 / ( 131.5 + SGoilAPI.Dmnl );

        double X = Math.Pow(Rso.ScfPerStb , n) * Math.Pow(SGgas.Dmnl , o) / Math.Pow(SGo , p) + q * Math.Pow(T.DegF - 60 , r) + s * Rso.ScfPerStb;
        double T2 = w + 2 * Math.Pow(Rso.ScfPerStb , y) / Math.Pow(SGgas.Dmnl , z) * ( T.DegF - 60 );

        // T2 is a local term built from GOR, gas gravity and temperature, not a temperature. H
        // divides X^u by its square.
        double H = Math.Pow(X , u) / Math.Pow(T2 , 2);

        // The last term has the same (T - 60)·API / gas-gravity shape as the Vasquez and Beggs
        // form.
        double Bo = ai + aj * H + aq * H * H + ak * ( T.DegF - 60 ) * SGoilAPI.Dmnl / SGgas.Dmnl;

        FvfBounds.Oil.Validate(Bo , nameof(Bo));
        return VolumeFactor.FromBblPerStb(Bo);
    }

    /// <summary>
    /// This is shared by every saturated correlation above. The checks run in order: gas gravity,
    /// API, GOR, then temperature.
    /// </summary>
    private static void ValidateOilInputs(GasSpecificGravity SGgas , ApiGravity SGoilAPI , SolutionRelation Rso , Temperature T)
    {
        GravityBounds.Gas.Validate(SGgas.Dmnl , "SGgas.Dmnl");
        GravityBounds.Api.Validate(SGoilAPI.Dmnl , "SGoilAPI.Dmnl");
        GorBounds.Solution.Validate(Rso.ScfPerStb , "Rso.ScfPerStb");
        TemperatureBounds.Reservoir.Validate(T , nameof(T));
    }
}
