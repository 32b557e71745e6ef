/*
 * Exposes PKN, KGD and radial fracture-geometry formulas as worksheet functions, each a one-line
 * pass-through to a static method of PKNModel, KGDModel or RadialModel. Arguments reach the model
 * in their declared order and without conversion, so the units in each parameter description are
 * the units the model receives. The wrappers keep no state and check nothing, so any range limit
 * or error comes only from the model methods. Results chain across cells: a wellbore width in
 * inches from a width function feeds that model's Pnet, Volume and Wavg functions, and a
 * half-length or radius in feet feeds Volume.
 */
using Mimebex.Excel.Functions.Core;
using Mimebex.Engineering.Frac.Geometry;

namespace Mimebex.PO.Module.Udf.Category.Frac;

/// <summary>
/// Excel UDF functions for hydraulic fracture geometry models (PKN, KGD, Radial).
/// </summary>
public static class GeometryFunctions
{
    #region PKN Model Functions

    /// <summary>
    /// This variant takes a known half-length L and Young's modulus E rather than G and nu, and has
    /// no pumping-time argument, unlike the NoLoss and Leakoff width functions.
    /// </summary>
    [ExcelUDF(
        UnicodeName = "PO.FRAC.PKN.Width",
        Description = "Perkins-Kern-Nordgren (PKN) fracture width at wellbore, [in].")]
    public static double PKN_Width(
        [ExcelUDFParameter(UnicodeName = "Q", Description = "Injection rate (one wing), [bbl/min].")] double Q,
        [ExcelUDFParameter(UnicodeName = "Ul", Description = "Fluid viscosity, [cP].")] double mu,
        [ExcelUDFParameter(UnicodeName = "L", Description = "Fracture half-length, [ft].")] double L,
        [ExcelUDFParameter(UnicodeName = "E", Description = "Young's modulus, [psi].")] double E)
    {
        // Arguments are passed by position, so the order Q, mu, L, E must stay aligned with the
        // PKNModel.FractureWidth signature; reordering parameters here would silently reorder them
        // in the model.
        return PKNModel.FractureWidth(Q, mu, L, E);
    }

    /// <summary>
    /// This variant takes the same Q, mu, h, G, nu and t as PKN_LengthNoLoss, so one row of input
    /// cells gives a matching width and half-length at the same pumping time.
    /// </summary>
    [ExcelUDF(
        UnicodeName = "PO.FRAC.PKN.Width.NoLoss",
        Description = "Perkins-Kern-Nordgren (PKN) fracture width without fluid loss, [in].")]
    public static double PKN_WidthNoLoss(
        [ExcelUDFParameter(UnicodeName = "Q", Description = "Injection rate (one wing), [bbl/min].")] double Q,
        [ExcelUDFParameter(UnicodeName = "Ul", Description = "Fluid viscosity, [cP].")] double mu,
        [ExcelUDFParameter(UnicodeName = "h", Description = "Fracture height, [ft].")] double h,
        [ExcelUDFParameter(UnicodeName = "G", Description = "Shear modulus, [psi].")] double G,
        [ExcelUDFParameter(UnicodeName = "nu", Description = "Poisson's ratio, [dimensionless].")] double nu,
        [ExcelUDFParameter(UnicodeName = "t", Description = "Pumping time, [min].")] double t)
    {
        // The Excel argument names Ul and G map to mu and G here; only the C# names appear in the
        // model call.
        return PKNModel.FractureWidthNoLoss(Q, mu, h, G, nu, t);
    }

    /// <summary>
    /// The description covers only the high-leakoff limit; inputs between that limit and the
    /// no-loss range have no result from either form, and the worksheet has to handle that gap.
    /// </summary>
    [ExcelUDF(
        UnicodeName = "PO.FRAC.PKN.Width.Leakoff",
        Description = "Perkins-Kern-Nordgren (PKN) fracture width at the wellbore in Carter's high-leakoff limit " +
                      "(t_D >= 1), [in]. Outside the limit it is #VALUE!: use PO.FRAC.PKN.Width.NoLoss for t_D < 0.01; " +
                      "no closed form covers the range between.")]
    public static double PKN_WidthWithLeakoff(
        [ExcelUDFParameter(UnicodeName = "Q", Description = "Injection rate (one wing), [bbl/min].")] double Q,
        [ExcelUDFParameter(UnicodeName = "Ul", Description = "Fluid viscosity, [cP].")] double mu,
        [ExcelUDFParameter(UnicodeName = "h", Description = "Fracture height, [ft].")] double h,
        [ExcelUDFParameter(UnicodeName = "G", Description = "Shear modulus, [psi].")] double G,
        [ExcelUDFParameter(UnicodeName = "nu", Description = "Poisson's ratio, [dimensionless].")] double nu,
        [ExcelUDFParameter(UnicodeName = "C", Description = "Carter leakoff coefficient, [ft/sqrt(min)].")] double C,
        [ExcelUDFParameter(UnicodeName = "t", Description = "Pumping time, [min].")] double t)
    {
        // No limit test happens here, so whatever the model returns outside t_D >= 1 is what the
        // cell shows.
        return PKNModel.FractureWidthWithLeakoff(Q, mu, h, G, nu, C, t);
    }

    /// <summary>
    /// The half-length is in feet and fits the L argument of PKN_Width and PKN_Volume.
    /// </summary>
    [ExcelUDF(
        UnicodeName = "PO.FRAC.PKN.Length.NoLoss",
        Description = "Perkins-Kern-Nordgren (PKN) fracture half-length without fluid loss, [ft].")]
    public static double PKN_LengthNoLoss(
        [ExcelUDFParameter(UnicodeName = "Q", Description = "Injection rate (one wing), [bbl/min].")] double Q,
        [ExcelUDFParameter(UnicodeName = "Ul", Description = "Fluid viscosity, [cP].")] double mu,
        [ExcelUDFParameter(UnicodeName = "h", Description = "Fracture height, [ft].")] double h,
        [ExcelUDFParameter(UnicodeName = "G", Description = "Shear modulus, [psi].")] double G,
        [ExcelUDFParameter(UnicodeName = "nu", Description = "Poisson's ratio, [dimensionless].")] double nu,
        [ExcelUDFParameter(UnicodeName = "t", Description = "Pumping time, [min].")] double t)
    {
        return PKNModel.FractureLengthNoLoss(Q, mu, h, G, nu, t);
    }

    /// <summary>
    /// This function takes exactly the inputs of PKN_WidthWithLeakoff, so both can read one shared
    /// set of cells, and the same t_D limit applies to both.
    /// </summary>
    [ExcelUDF(
        UnicodeName = "PO.FRAC.PKN.Length.Leakoff",
        Description = "Perkins-Kern-Nordgren (PKN) fracture half-length in Carter's high-leakoff limit (t_D >= 1), " +
                      "[ft]. Outside the limit it is #VALUE!: use PO.FRAC.PKN.Length.NoLoss for t_D < 0.01; no " +
                      "closed form covers the range between.")]
    public static double PKN_LengthWithLeakoff(
        [ExcelUDFParameter(UnicodeName = "Q", Description = "Injection rate (one wing), [bbl/min].")] double Q,
        [ExcelUDFParameter(UnicodeName = "Ul", Description = "Fluid viscosity, [cP].")] double mu,
        [ExcelUDFParameter(UnicodeName = "h", Description = "Fracture height, [ft].")] double h,
        [ExcelUDFParameter(UnicodeName = "G", Description = "Shear modulus, [psi].")] double G,
        [ExcelUDFParameter(UnicodeName = "nu", Description = "Poisson's ratio, [dimensionless].")] double nu,
        [ExcelUDFParameter(UnicodeName = "C", Description = "Carter leakoff coefficient, [ft/sqrt(min)].")] double C,
        [ExcelUDFParameter(UnicodeName = "t", Description = "Pumping time, [min].")] double t)
    {
        // C sits after nu and before t, matching the argument order of the width variant.
        return PKNModel.FractureLengthWithLeakoff(Q, mu, h, G, nu, C, t);
    }

    /// <summary>
    /// This form takes E and nu with height, whereas KGD_NetPressure takes G with half-length; w is
    /// the wellbore width in inches from one of the PKN width functions.
    /// </summary>
    [ExcelUDF(
        UnicodeName = "PO.FRAC.PKN.Pnet",
        Description = "Perkins-Kern-Nordgren (PKN) net fracturing pressure, [psi].")]
    public static double PKN_NetPressure(
        [ExcelUDFParameter(UnicodeName = "w", Description = "Fracture width at wellbore, [in].")] double w,
        [ExcelUDFParameter(UnicodeName = "h", Description = "Fracture height, [ft].")] double h,
        [ExcelUDFParameter(UnicodeName = "E", Description = "Young's modulus, [psi].")] double E,
        [ExcelUDFParameter(UnicodeName = "nu", Description = "Poisson's ratio, [dimensionless].")] double nu)
    {
        // The result is whatever PKNModel.NetPressure returns; nothing is rounded or clamped here.
        return PKNModel.NetPressure(w, h, E, nu);
    }

    /// <summary>
    /// The description gives the volume for one wing, which pairs with the one-wing rate the PKN
    /// functions take; KGD_Volume instead covers both wings.
    /// </summary>
    [ExcelUDF(
        UnicodeName = "PO.FRAC.PKN.Volume",
        Description = "Perkins-Kern-Nordgren (PKN) fracture volume (one wing), [bbl].")]
    public static double PKN_Volume(
        [ExcelUDFParameter(UnicodeName = "w", Description = "Maximum width at wellbore, [in].")] double w,
        [ExcelUDFParameter(UnicodeName = "h", Description = "Fracture height, [ft].")] double h,
        [ExcelUDFParameter(UnicodeName = "L", Description = "Fracture half-length, [ft].")] double L)
    {
        // The argument order is w, h, L, the same as KGD_Volume, so one set of cells can drive
        // either model.
        return PKNModel.FractureVolume(w, h, L);
    }

    /// <summary>
    /// The average depends on wMax alone; no height, length or rock property enters.
    /// </summary>
    [ExcelUDF(
        UnicodeName = "PO.FRAC.PKN.Wavg",
        Description = "Perkins-Kern-Nordgren (PKN) average fracture width, [in].")]
    public static double PKN_AvgWidth(
        [ExcelUDFParameter(UnicodeName = "wMax", Description = "Maximum width at wellbore, [in].")] double wMax)
    {
        return PKNModel.AverageWidth(wMax);
    }

    #endregion

    #region KGD Model Functions

    /// <summary>
    /// KGD width takes Q for both wings, unlike the PKN one-wing rate, and uses G without nu; the
    /// General variant swaps G for E and adds nu.
    /// </summary>
    [ExcelUDF(
        UnicodeName = "PO.FRAC.KGD.Width",
        Description = "Khristianovic-Geertsma-de Klerk (KGD) fracture width at wellbore, [in].")]
    public static double KGD_Width(
        [ExcelUDFParameter(UnicodeName = "Q", Description = "Injection rate (both wings), [bbl/min].")] double Q,
        [ExcelUDFParameter(UnicodeName = "Ul", Description = "Fluid viscosity, [cP].")] double mu,
        [ExcelUDFParameter(UnicodeName = "L", Description = "Fracture half-length, [ft].")] double L,
        [ExcelUDFParameter(UnicodeName = "h", Description = "Fracture height, [ft].")] double h,
        [ExcelUDFParameter(UnicodeName = "G", Description = "Shear modulus, [psi].")] double G)
    {
        // The order Q, mu, L, h, G puts L before h, which is the reverse of the PKN NoLoss
        // functions where h follows mu.
        return KGDModel.FractureWidth(Q, mu, L, h, G);
    }

    /// <summary>
    /// This variant uses E and nu in place of G, so a worksheet switching from KGD_Width needs a
    /// different set of rock-property cells, not just a new name.
    /// </summary>
    [ExcelUDF(
        UnicodeName = "PO.FRAC.KGD.Width.General",
        Description = "Khristianovic-Geertsma-de Klerk (KGD) fracture width (generalized with Poisson's ratio), [in].")]
    public static double KGD_WidthGeneral(
        [ExcelUDFParameter(UnicodeName = "Q", Description = "Injection rate (both wings), [bbl/min].")] double Q,
        [ExcelUDFParameter(UnicodeName = "Ul", Description = "Fluid viscosity, [cP].")] double mu,
        [ExcelUDFParameter(UnicodeName = "L", Description = "Fracture half-length, [ft].")] double L,
        [ExcelUDFParameter(UnicodeName = "h", Description = "Fracture height, [ft].")] double h,
        [ExcelUDFParameter(UnicodeName = "E", Description = "Young's modulus, [psi].")] double E,
        [ExcelUDFParameter(UnicodeName = "nu", Description = "Poisson's ratio, [dimensionless].")] double nu)
    {
        // E and nu are passed last, matching their declared order.
        return KGDModel.FractureWidthGeneral(Q, mu, L, h, E, nu);
    }

    /// <summary>
    /// This function has no nu argument, unlike PKN_LengthNoLoss, and Q again covers both wings.
    /// </summary>
    [ExcelUDF(
        UnicodeName = "PO.FRAC.KGD.Length.NoLoss",
        Description = "Khristianovic-Geertsma-de Klerk (KGD) fracture half-length without fluid loss, [ft].")]
    public static double KGD_LengthNoLoss(
        [ExcelUDFParameter(UnicodeName = "Q", Description = "Injection rate (both wings), [bbl/min].")] double Q,
        [ExcelUDFParameter(UnicodeName = "Ul", Description = "Fluid viscosity, [cP].")] double mu,
        [ExcelUDFParameter(UnicodeName = "h", Description = "Fracture height, [ft].")] double h,
        [ExcelUDFParameter(UnicodeName = "G", Description = "Shear modulus, [psi].")] double G,
        [ExcelUDFParameter(UnicodeName = "t", Description = "Pumping time, [min].")] double t)
    {
        // The half-length in feet fits the L argument of KGD_Width, KGD_NetPressure and
        // KGD_Volume.
        return KGDModel.FractureLengthNoLoss(Q, mu, h, G, t);
    }

    /// <summary>
    /// The limit here is stated in terms of K_u rather than t_D; the wrapper checks neither, and
    /// returns the model result as is.
    /// </summary>
    [ExcelUDF(
        UnicodeName = "PO.FRAC.KGD.Length.Leakoff",
        Description = "Khristianovic-Geertsma-de Klerk (KGD) fracture half-length in the high-leakoff limit (K_u >= 1), " +
                      "[ft]. Outside the limit it is #VALUE!: use PO.FRAC.KGD.Length.NoLoss when leakoff is negligible; " +
                      "no closed form covers the range between.")]
    public static double KGD_LengthWithLeakoff(
        [ExcelUDFParameter(UnicodeName = "Q", Description = "Injection rate (both wings), [bbl/min].")] double Q,
        [ExcelUDFParameter(UnicodeName = "Ul", Description = "Fluid viscosity, [cP].")] double mu,
        [ExcelUDFParameter(UnicodeName = "h", Description = "Fracture height, [ft].")] double h,
        [ExcelUDFParameter(UnicodeName = "G", Description = "Shear modulus, [psi].")] double G,
        [ExcelUDFParameter(UnicodeName = "C", Description = "Carter leakoff coefficient, [ft/sqrt(min)].")] double C,
        [ExcelUDFParameter(UnicodeName = "t", Description = "Pumping time, [min].")] double t)
    {
        // C comes before t, as in the PKN leakoff functions, so the trailing C, t cells line up
        // across models.
        return KGDModel.FractureLengthWithLeakoff(Q, mu, h, G, C, t);
    }

    /// <summary>
    /// The pressure comes from wellbore width, half-length and G only; height does not enter,
    /// unlike in the PKN form.
    /// </summary>
    [ExcelUDF(
        UnicodeName = "PO.FRAC.KGD.Pnet",
        Description = "Khristianovic-Geertsma-de Klerk (KGD) net fracturing pressure, [psi].")]
    public static double KGD_NetPressure(
        [ExcelUDFParameter(UnicodeName = "ww", Description = "Maximum fracture width at wellbore, [in].")] double ww,
        [ExcelUDFParameter(UnicodeName = "L", Description = "Fracture half-length, [ft].")] double L,
        [ExcelUDFParameter(UnicodeName = "G", Description = "Shear modulus, [psi].")] double G)
    {
        return KGDModel.NetPressure(ww, L, G);
    }

    /// <summary>
    /// The volume covers both wings, with arguments ordered ww, h, L as in PKN_Volume.
    /// </summary>
    [ExcelUDF(
        UnicodeName = "PO.FRAC.KGD.Volume",
        Description = "Khristianovic-Geertsma-de Klerk (KGD) fracture volume (both wings), [bbl].")]
    public static double KGD_Volume(
        [ExcelUDFParameter(UnicodeName = "ww", Description = "Maximum width at wellbore, [in].")] double ww,
        [ExcelUDFParameter(UnicodeName = "h", Description = "Fracture height, [ft].")] double h,
        [ExcelUDFParameter(UnicodeName = "L", Description = "Fracture half-length, [ft].")] double L)
    {
        return KGDModel.FractureVolume(ww, h, L);
    }

    /// <summary>
    /// This takes the same single input as PKN_AvgWidth but is routed to KGDModel.
    /// </summary>
    [ExcelUDF(
        UnicodeName = "PO.FRAC.KGD.Wavg",
        Description = "Khristianovic-Geertsma-de Klerk (KGD) average fracture width, [in].")]
    public static double KGD_AvgWidth(
        [ExcelUDFParameter(UnicodeName = "wMax", Description = "Maximum width at wellbore, [in].")] double wMax)
    {
        return KGDModel.AverageWidth(wMax);
    }

    #endregion

    #region Radial Model Functions

    /// <summary>
    /// Radial width takes a radius R in place of height and half-length, and its rate description
    /// carries no wing qualifier.
    /// </summary>
    [ExcelUDF(
        UnicodeName = "PO.FRAC.Radial.Width",
        Description = "Radial (Penny-shaped) fracture width at wellbore, [in].")]
    public static double Radial_Width(
        [ExcelUDFParameter(UnicodeName = "Q", Description = "Injection rate, [bbl/min].")] double Q,
        [ExcelUDFParameter(UnicodeName = "Ul", Description = "Fluid viscosity, [cP].")] double mu,
        [ExcelUDFParameter(UnicodeName = "R", Description = "Fracture radius, [ft].")] double R,
        [ExcelUDFParameter(UnicodeName = "G", Description = "Shear modulus, [psi].")] double G)
    {
        // R is passed where the other models' width functions take L.
        return RadialModel.FractureWidth(Q, mu, R, G);
    }

    /// <summary>
    /// The radius depends only on Q, mu, G and t, with no height or Poisson's ratio input.
    /// </summary>
    [ExcelUDF(
        UnicodeName = "PO.FRAC.Radial.Radius.NoLoss",
        Description = "Radial (Penny-shaped) fracture radius without fluid loss, [ft].")]
    public static double Radial_RadiusNoLoss(
        [ExcelUDFParameter(UnicodeName = "Q", Description = "Injection rate, [bbl/min].")] double Q,
        [ExcelUDFParameter(UnicodeName = "Ul", Description = "Fluid viscosity, [cP].")] double mu,
        [ExcelUDFParameter(UnicodeName = "G", Description = "Shear modulus, [psi].")] double G,
        [ExcelUDFParameter(UnicodeName = "t", Description = "Pumping time, [min].")] double t)
    {
        return RadialModel.FractureRadiusNoLoss(Q, mu, G, t);
    }

    /// <summary>
    /// The description states the same K_u limit as the KGD leakoff length, and inputs outside it
    /// are not filtered here.
    /// </summary>
    [ExcelUDF(
        UnicodeName = "PO.FRAC.Radial.Radius.Leakoff",
        Description = "Radial (Penny-shaped) fracture radius in the high-leakoff limit (K_u >= 1), [ft]. Outside the " +
                      "limit it is #VALUE!: use PO.FRAC.Radial.Radius.NoLoss when leakoff is negligible; no closed form " +
                      "covers the range between.")]
    public static double Radial_RadiusWithLeakoff(
        [ExcelUDFParameter(UnicodeName = "Q", Description = "Injection rate, [bbl/min].")] double Q,
        [ExcelUDFParameter(UnicodeName = "Ul", Description = "Fluid viscosity, [cP].")] double mu,
        [ExcelUDFParameter(UnicodeName = "G", Description = "Shear modulus, [psi].")] double G,
        [ExcelUDFParameter(UnicodeName = "C", Description = "Carter leakoff coefficient, [ft/sqrt(min)].")] double C,
        [ExcelUDFParameter(UnicodeName = "t", Description = "Pumping time, [min].")] double t)
    {
        // C comes before t, matching the other leakoff geometry wrappers.
        return RadialModel.FractureRadiusWithLeakoff(Q, mu, G, C, t);
    }

    /// <summary>
    /// This needs both G and nu, where PKN_NetPressure needs E and nu, with R in the place of
    /// height.
    /// </summary>
    [ExcelUDF(
        UnicodeName = "PO.FRAC.Radial.Pnet",
        Description = "Radial (Penny-shaped) fracture net pressure, [psi].")]
    public static double Radial_NetPressure(
        [ExcelUDFParameter(UnicodeName = "ww", Description = "Maximum fracture width at wellbore, [in].")] double ww,
        [ExcelUDFParameter(UnicodeName = "R", Description = "Fracture radius, [ft].")] double R,
        [ExcelUDFParameter(UnicodeName = "G", Description = "Shear modulus, [psi].")] double G,
        [ExcelUDFParameter(UnicodeName = "nu", Description = "Poisson's ratio, [dimensionless].")] double nu)
    {
        return RadialModel.NetPressure(ww, R, G, nu);
    }

    /// <summary>
    /// Only ww and R enter, since the radial form has no separate height argument.
    /// </summary>
    [ExcelUDF(
        UnicodeName = "PO.FRAC.Radial.Volume",
        Description = "Radial (Penny-shaped) fracture volume, [bbl].")]
    public static double Radial_Volume(
        [ExcelUDFParameter(UnicodeName = "ww", Description = "Maximum width at wellbore, [in].")] double ww,
        [ExcelUDFParameter(UnicodeName = "R", Description = "Fracture radius, [ft].")] double R)
    {
        return RadialModel.FractureVolume(ww, R);
    }

    /// <summary>
    /// The input is the wellbore width, for example from Radial_Width, and the call goes to
    /// RadialModel.
    /// </summary>
    [ExcelUDF(
        UnicodeName = "PO.FRAC.Radial.Wavg",
        Description = "Radial (Penny-shaped) fracture average width, [in].")]
    public static double Radial_AvgWidth(
        [ExcelUDFParameter(UnicodeName = "wMax", Description = "Maximum width at wellbore, [in].")] double wMax)
    {
        return RadialModel.AverageWidth(wMax);
    }

    #endregion
}
