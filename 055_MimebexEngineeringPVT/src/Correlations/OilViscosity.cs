using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.PVT.Correlations;

/// <summary>
/// Oil viscosity correlations spanning the three main PVT regimes (dead oil, saturated/live oil, and
/// undersaturated oil). Each method validates its inputs on entry and its result on exit so out-of-envelope
/// arguments are rejected before a value is returned.
/// </summary>
public static class OilViscosity
{
    /// <summary>
    /// Computes dead-oil viscosity from API gravity and temperature using Beal (1946).
    /// </summary>
    /// <param name="SGoilAPI">Stock-tank oil API gravity.</param>
    /// <param name="T">Temperature.</param>
    /// <returns>
    /// Dead-oil viscosity in centipoise.
    /// </returns>
    public static Viscosity DeadByBeal1946(ApiGravity SGoilAPI , Temperature T)
    {
        GravityBounds.Api.Validate(SGoilAPI.Dmnl , "SGoilAPI.Dmnl");
        TemperatureBounds.Reservoir.Validate(T , nameof(T));

        double API = SGoilAPI.Dmnl;
        double Tf  = T.DegF;

        // E is the exponent on the temperature ratio and falls as API rises. At 35 API, E =
        // 10^(0.43 + 0.238), about 4.66.
        double E  = Math.Pow(10 , 0.43 + (8.33 / API));
        // At 160 °F the ratio 360 / (Tf + 200) is 1, so the result equals the bracketed gravity
        // term. Example: 35 API at 200 °F gives 2.14 × 0.9^4.66, about 1.31 cP.
        Viscosity result = Viscosity.FromCP((0.32 + (1.8 * Math.Pow(10 , 7) / Math.Pow(API , 4.53))) * Math.Pow(360.0 / (Tf + 200) , E));

        ViscosityBounds.DeadOil.Validate(result , nameof(result));
        return result;
    }

    /// <summary>
    /// Computes dead-oil viscosity from API gravity and temperature using Glaso (1980).
    /// </summary>
    /// <param name="SGoilAPI">Stock-tank oil API gravity.</param>
    /// <param name="T">Temperature.</param>
    /// <returns>
    /// Dead-oil viscosity in centipoise.
    /// </returns>
    public static Viscosity DeadByGlaso1980(ApiGravity SGoilAPI , Temperature T)
    {
        GravityBounds.Api.Validate(SGoilAPI.Dmnl , "SGoilAPI.Dmnl");
        TemperatureBounds.Reservoir.Validate(T , nameof(T));

        double API = SGoilAPI.Dmnl;
        double Tf  = T.DegF;

        double A = 3.141 * Math.Pow(10 , 10) * Math.Pow(Tf , -3.444);
        double B = Math.Log10(API);
        // At 200 °F, A ≈ 374 and X ≈ -12.72. With 35 API, (log10 35)^X ≈ 0.0040, which gives about
        // 1.49 cP.
        double X = (10.313 * Math.Log10(Tf)) - 36.447;

        Viscosity result = Viscosity.FromCP(A * Math.Pow(B , X));
        ViscosityBounds.DeadOil.Validate(result , nameof(result));
        return result;
    }

    /// <summary>
    /// Computes live-oil viscosity from dead-oil viscosity and solution GOR using Chew and Connally (1959).
    /// </summary>
    /// <param name="Rso">Live-oil solution gas-oil ratio in SCF/STB.</param>
    /// <param name="Uod">Dead-oil viscosity in centipoise.</param>
    /// <returns>
    /// Live-oil viscosity in centipoise.
    /// </returns>
    public static Viscosity SaturatedByChewConnally1959(SolutionRelation Rso , Viscosity Uod)
    {
        GorBounds.Solution.Validate(Rso.ScfPerStb , "Rso.ScfPerStb");
        ViscosityBounds.DeadOil.Validate(Uod , nameof(Uod));

        double Rs = Rso.ScfPerStb;
        double Ud = Uod.CP;

        // At Rs = 0, A is 1 and B is 0.992, so the live value stays near the dead-oil value. A
        // stays below 1 while Rs is under about 3,364 SCF/STB.
        double A = Math.Pow(10 , Rs * ((0.00000022 * Rs) - 0.00074));
        double B = (0.68 / Math.Pow(10 , 0.000086200 * Rs)) + (0.25 / Math.Pow(10 , 0.0011 * Rs)) + (0.062 / Math.Pow(10 , 0.003740 * Rs));

        Viscosity result = Viscosity.FromCP(A * Math.Pow(Ud , B));
        ViscosityBounds.LiveOil.Validate(result , nameof(result));
        return result;
    }

    /// <summary>
    /// Computes undersaturated-oil viscosity above the bubble point using Kouzel (1965).
    /// </summary>
    /// <param name="P">Reservoir pressure.</param>
    /// <param name="Pb">Bubble-point pressure used as the reference pressure.</param>
    /// <param name="Uob">Oil viscosity at the bubble point in centipoise.</param>
    /// <returns>
    /// Undersaturated-oil viscosity in centipoise.
    /// </returns>
    public static Viscosity UndersaturatedByKouzel1965(Pressure P , Pressure Pb , Viscosity Uob)
    {
        PressureBounds.Reservoir.Validate(P , nameof(P));
        PressureBounds.BubblePoint.Validate(Pb , nameof(Pb));
        ViscosityBounds.Oil.Validate(Uob , nameof(Uob));

        // At P = Pb, dp is zero and the result equals Uob. Above Pb the viscosity grows
        // exponentially with dp.
        double dp = P.Psi - Pb.Psi;
        double ob = Uob.CP;
        double A  = 0.0000550318 + (0.0000377163 * Math.Pow(ob , 0.278));

        Viscosity result = Viscosity.FromCP(ob * Math.Exp(A * dp));
        ViscosityBounds.Oil.Validate(result , nameof(result));
        return result;
    }

    /// <summary>
    /// Computes undersaturated-oil viscosity above the bubble point using Vasquez and Beggs (1980).
    /// </summary>
    /// <param name="P">Reservoir pressure.</param>
    /// <param name="Pb">Bubble-point pressure used as the reference pressure.</param>
    /// <param name="Uob">Oil viscosity at the bubble point in centipoise.</param>
    /// <returns>
    /// Undersaturated-oil viscosity in centipoise.
    /// </returns>
    public static Viscosity UnderSaturatedByVasquezBeggs1980(Pressure P , Pressure Pb , Viscosity Uob)
    {
        PressureBounds.Reservoir.Validate(P , nameof(P));
        PressureBounds.BubblePoint.Validate(Pb , nameof(Pb));
        ViscosityBounds.Oil.Validate(Uob , nameof(Uob));

        // The exponent m depends only on P, not on Pb. At 3000 psi, m ≈ 0.266, so P/Pb = 1.5
        // raises viscosity by about 11%.
        double m      = 2.6 * Math.Pow(P.Psi , 1.187) * Math.Exp(-11.513 - (0.00008980 * P.Psi));
        // At P = Pb the ratio is 1, so the result equals Uob.
        Viscosity result = Viscosity.FromCP(Uob.CP * Math.Pow(P.Psi / Pb.Psi , m));
        ViscosityBounds.Oil.Validate(result , nameof(result));
        return result;
    }

    /// <summary>
    /// Computes dead-oil viscosity from API gravity and temperature using Egbogah and Ng (1983).
    /// </summary>
    /// <param name="SGoilAPI">Stock-tank oil API gravity.</param>
    /// <param name="T">Temperature.</param>
    /// <returns>
    /// Dead-oil viscosity in centipoise.
    /// </returns>
    public static Viscosity DeadByEgbogah1983(ApiGravity SGoilAPI , Temperature T)
    {
        GravityBounds.Api.Validate(SGoilAPI.Dmnl , "SGoilAPI.Dmnl");
        TemperatureBounds.Reservoir.Validate(T , nameof(T));

        // This is the Egbogah form log10(log10(μ + 1)) = C, unwound on the result line. Example:
        // 35 API at 200 °F gives C ≈ -0.311.
        double C   = 1.8653 - (0.025086 * SGoilAPI.Dmnl) - (0.5644 * Math.Log10(T.DegF));

        // The -1 undoes the +1 inside the double log. With C ≈ -0.311, 10^(10^C) ≈ 3.08, which
        // gives about 2.08 cP.
        Viscosity result = Viscosity.FromCP(Math.Pow(10 , Math.Pow(10 , C)) - 1);
        ViscosityBounds.DeadOil.Validate(result , nameof(result));
        return result;
    }

    /// <summary>
    /// Computes live-oil viscosity from dead-oil viscosity and solution GOR using Beggs and Robinson (1975).
    /// </summary>
    /// <param name="Rso">Live-oil solution gas-oil ratio in SCF/STB.</param>
    /// <param name="Uod">Dead-oil viscosity in centipoise.</param>
    /// <returns>
    /// Live-oil viscosity in centipoise.
    /// </returns>
    public static Viscosity SaturatedByBeggsRobinson1975(SolutionRelation Rso , Viscosity Uod)
    {
        GorBounds.Solution.Validate(Rso.ScfPerStb , "Rso.ScfPerStb");
        ViscosityBounds.DeadOil.Validate(Uod , nameof(Uod));

        // At Rs = 0, both A and B come out at about 1.000, so the result reduces to the dead-oil
        // viscosity. The +100 and +150 offsets keep the powers finite at zero gas.
        double A  = 10.715 * Math.Pow(Rso.ScfPerStb + 100 , -0.515);
        double B  = 5.44 * Math.Pow(Rso.ScfPerStb + 150 , -0.338);

        Viscosity result = Viscosity.FromCP(A * Math.Pow(Uod.CP , B));
        // The result is checked against live-oil bounds, while the input had to meet dead-oil
        // bounds.
        ViscosityBounds.LiveOil.Validate(result , nameof(result));
        return result;
    }
}
