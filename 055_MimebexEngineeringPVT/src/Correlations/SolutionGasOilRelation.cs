using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.PVT.Correlations;

/// <summary>
/// Live-oil solution gas-oil ratio correlations. Each entry validates its inputs on entry and its
/// computed result on exit so out-of-envelope arguments or any internal calculation drift are rejected.
/// </summary>
public static class SolutionGasOilRelation
{
    /// <summary>
    /// Computes the solution gas-oil ratio at a pressure and temperature using Standing correlation (Standing, 1947).
    /// </summary>
    /// <param name="SGgas">Gas specific gravity.</param>
    /// <param name="SGoilAPI">Stock-tank oil API gravity.</param>
    /// <param name="P">Reservoir pressure.</param>
    /// <param name="T">Reservoir temperature.</param>
    /// <returns>
    /// Solution gas-oil ratio in SCF/STB.
    /// </returns>
    public static SolutionRelation ByStanding1947(GasSpecificGravity SGgas , ApiGravity SGoilAPI , Pressure P , Temperature T)
    {
        ValidateGorInputs(SGgas , SGoilAPI , P , T);

        // y rises with temperature and falls with API. At 200 °F and 35 API, y is about -0.256.
        double y = (.00091 * T.DegF) - (.0125 * SGoilAPI.Dmnl);

        // 1.2048192771084338 is 1 / 0.83. Example: gas gravity 0.75, 35 API, 2000 psi and 200 °F
        // give (111.29 × 1.80)^1.2048 × 0.75, about 445 SCF/STB.
        double rsol = SGgas.Dmnl * Math.Pow((P.Psi / 18.2 + 1.4) * Math.Pow(10 , -y) , 1.2048192771084338D);
        GorBounds.Solution.Validate(rsol , "Rso");
        return SolutionRelation.FromScfPerStb(rsol);
    }

    /// <summary>
    /// Computes the solution gas-oil ratio at a pressure and temperature using Standing correlation (Standing, 1981).
    /// </summary>
    /// <param name="SGgas">Gas specific gravity.</param>
    /// <param name="SGoilAPI">Stock-tank oil API gravity.</param>
    /// <param name="P">Reservoir pressure.</param>
    /// <param name="T">Reservoir temperature.</param>
    /// <returns>
    /// Solution gas-oil ratio in SCF/STB.
    /// </returns>
    public static SolutionRelation ByStanding1981(GasSpecificGravity SGgas , ApiGravity SGoilAPI , Pressure P , Temperature T)
    {
        ValidateGorInputs(SGgas , SGoilAPI , P , T);

        double y = (.00091 * T.DegF) - (.0125 * SGoilAPI.Dmnl);

        // Dividing by 10^y is the same as multiplying by 10^-y. Unlike the 1947 form, there is no
        // +1.4 term and the exponent is rounded to 1.204.
        var rsol = SGgas.Dmnl * Math.Pow((P.Psi / (18 * Math.Pow(10 , y))) , 1.204);
        GorBounds.Solution.Validate(rsol , "Rso");
        return SolutionRelation.FromScfPerStb(rsol);
    }

    /// <summary>
    /// Computes the solution gas-oil ratio at a pressure and temperature using Vasquez and Beggs correlation (1980).
    /// </summary>
    /// <param name="SGgas">Gas specific gravity.</param>
    /// <param name="SGoilAPI">Stock-tank oil API gravity.</param>
    /// <param name="P">Reservoir pressure.</param>
    /// <param name="T">Reservoir temperature.</param>
    /// <returns>
    /// Solution gas-oil ratio in SCF/STB.
    /// </returns>
    public static SolutionRelation ByVasquezBeggs1980(GasSpecificGravity SGgas , ApiGravity SGoilAPI , Pressure P , Temperature T)
    {
        ValidateGorInputs(SGgas , SGoilAPI , P , T);

        double C1 = 0.0362;
        double C2 = 1.0937;
        double C3 = 25.7240;

        // Only API strictly above 30 switches coefficient sets, so exactly 30 API keeps the first
        // set.
        if (SGoilAPI.Dmnl > 30)
        {
            C1 = 0.0178;
            C2 = 1.1870;
            C3 = 23.9310;
        }

        // T + 459.67 converts °F to Rankine.
        double rsol = C1 * SGgas.Dmnl * Math.Pow(P.Psi , C2) * Math.Exp(C3 * ( SGoilAPI.Dmnl / ( T.DegF + 459.67 ) ));
        GorBounds.Solution.Validate(rsol , "Rso");
        return SolutionRelation.FromScfPerStb(rsol);
    }

    /// <summary>
    /// Computes the solution gas-oil ratio at a pressure and temperature using Glaso correlation (1980).
    /// </summary>
    /// <param name="SGgas">Gas specific gravity.</param>
    /// <param name="SGoilAPI">Stock-tank oil API gravity.</param>
    /// <param name="P">Reservoir pressure.</param>
    /// <param name="T">Reservoir temperature.</param>
    /// <returns>
    /// Solution gas-oil ratio in SCF/STB.
    /// </returns>
    public static SolutionRelation ByGlaso1980(GasSpecificGravity SGgas , ApiGravity SGoilAPI , Pressure P , Temperature T)
    {
        ValidateGorInputs(SGgas , SGoilAPI , P , T);

        // The square root is real only while log10 P stays at or below 14.1811 / 3.3093, which is
        // P up to about 19,290 psi. Its result a is then used as a power of 10.
        double a = 2.8869 - Math.Sqrt(14.1811 - ( 3.3093 * Math.Log10(P.Psi) ));
        double b = Math.Pow(10 , a);
        double rsol = SGgas.Dmnl * Math.Pow(b * Math.Pow(SGoilAPI.Dmnl , 0.989) / Math.Pow(T.DegF , 0.172) , 1.2255);
        GorBounds.Solution.Validate(rsol , "Rso");
        return SolutionRelation.FromScfPerStb(rsol);
    }

    /// <summary>
    /// Computes the solution gas-oil ratio at a pressure and temperature using al marhoun correlation (1988).
    /// </summary>
    /// <param name="SGgas">The gas specific gravity.</param>
    /// <param name="SGoilAPI">The oil api.</param>
    /// <param name="P">Pressure.</param>
    /// <param name="T">Temperature.</param>
    /// <returns>Solution gas ratio in scf/stb.</returns>
    public static SolutionRelation ByAlMarhoun1988(GasSpecificGravity SGgas , ApiGravity SGoilAPI , Pressure P , Temperature T)
    {
        ValidateGorInputs(SGgas , SGoilAPI , P , T);

        // T + 460 converts °F to Rankine. The Vasquez and Beggs form uses a 459.67 offset instead.
        double c = T.DegF + 460;
        // 141.5 / (131.5 + API) is the oil specific gravity. e gathers both gravity terms into one
        // factor.
        var e = 185.843208D * Math.Pow(SGgas.Dmnl , 1.877840D) * Math.Pow(141.5 / ( 131.5 + SGoilAPI.Dmnl ) , -3.14370D);

        var rsol = Math.Pow(e * Math.Pow(c , -1.32657) * P.Psi , 1.398441);
        GorBounds.Solution.Validate(rsol , "Rso");

        return SolutionRelation.FromScfPerStb(rsol);
    }

    /// <summary>
    /// Computes the solution gas-oil ratio at a pressure and temperature using Petrosky and Farshad correlation (1993).
    /// </summary>
    /// <param name="SGgas">The gas specific gravity.</param>
    /// <param name="SGoilAPI">The oil api.</param>
    /// <param name="P">Pressure.</param>
    /// <param name="T">Temperature.</param>
    /// <returns>The solution gas ratio in scf/stb.</returns>
    public static SolutionRelation ByPetroskyFarshad1993(GasSpecificGravity SGgas , ApiGravity SGoilAPI , Pressure P , Temperature T)
    {
        ValidateGorInputs(SGgas , SGoilAPI , P , T);

        double a = 0.0007916 * Math.Pow(SGoilAPI.Dmnl , 1.5410);
        double b = 0.00004561 * Math.Pow(T.DegF , 1.3911);
        // c is used below as a power of 10. It grows with API through a and shrinks with
        // temperature through b.
        double c = a - b;
        double d = P.Psi / 112.727 + 12.34;
        var j = Math.Pow(10 , c);

        var rsol = Math.Pow(d * Math.Pow(SGgas.Dmnl , 0.84390) * j , 1.731840);
        GorBounds.Solution.Validate(rsol , "Rso");
        return SolutionRelation.FromScfPerStb(rsol);
    }

    /// <summary>
    /// Computes the solution gas-oil ratio at a pressure and temperature using Dindoruk and Christman correlation (2001).
    /// </summary>
    /// <param name="SGgas">The gas specific gravity.</param>
    /// <param name="SGoilAPI">The oil api.</param>
    /// <param name="P">Pressure.</param>
    /// <param name="T">Temperature.</param>
    /// <returns>The solution gas ratio in scf/stb.</returns>
    public static SolutionRelation ByDindorukChristman2001(GasSpecificGravity SGgas , ApiGravity SGoilAPI , Pressure P , Temperature T)
    {
        ValidateGorInputs(SGgas , SGoilAPI , P , T);

        double c1 = 0.000004869960;
        double c2 = 5.730982539;
        double c3 = 0.0099251;
        double c4 = 1.776179364;
        double c5 = 44.2500268;
        double c6 = 2.702889206;
        double c7 = 0.744335673;
        double c8 = 3.35975497;
        double c9 = 28.10133245;
        double c10 = 1.579050160;
        double c11 = 0.928131344;
        var aa = ( c1 * Math.Pow(SGoilAPI.Dmnl , c2) + c3 * Math.Pow(T.DegF , c4) );
        var ab = c5 + 2 * Math.Pow(SGoilAPI.Dmnl , c6) / Math.Pow(P.Psi , c7);
        // ac is the exponent applied as 10^ac below. Pressure enters it only through the API term
        // in ab.
        double ac = aa / Math.Pow(ab , 2.0);

        double ad = P.Psi / c8 + c9;
        double ae = Math.Pow(SGgas.Dmnl , c10);
        double af = Math.Pow(10.0 , ac);

        // Every correlation here checks its result under the name "Rso" before wrapping it.
        var rsol = Math.Pow(ad * ae * af , c11);
        GorBounds.Solution.Validate(rsol , "Rso");

        return SolutionRelation.FromScfPerStb(rsol);
    }

    /// <summary>
    /// This is shared by every gas-oil ratio correlation above. The checks run in order: gas
    /// gravity, API, pressure, then temperature.
    /// </summary>
    private static void ValidateGorInputs(GasSpecificGravity SGgas , ApiGravity SGoilAPI , Pressure P , Temperature T)
    {
        GravityBounds.Gas.Validate(SGgas.Dmnl , "SGgas.Dmnl");
        GravityBounds.Api.Validate(SGoilAPI.Dmnl , "SGoilAPI.Dmnl");
        PressureBounds.Reservoir.Validate(P , nameof(P));
        TemperatureBounds.Reservoir.Validate(T , nameof(T));
    }
}
