/*
 * Exposes the gas-reservoir material balance as spreadsheet functions, forwarding each call to
 * GasMaterialBalance with no shared state. p/z and its modified form for geopressured reservoirs
 * are the quantities the estimators work on. The OGIP functions get gas in place from one survey,
 * from a regression over many surveys, or from the modified form. An OGIP result can then be
 * passed as G to the prediction and recovery-factor functions.
 */
using Mimebex.Excel.Functions.Core;
using Mimebex.Engineering.MBE.GasMBE;

namespace Mimebex.PO.Module.Udf.Category.MBE.GasMBE;

public static class GasMbeFunctions
{
    /// <summary>
    /// z is dimensionless, so the result stays in psi; for example, p = 3000 and z = 0.85 give
    /// about 3529.
    /// </summary>
    [ExcelUDF(UnicodeName = "PO.MBE.Gas.Pz", Description = "Calculates p/z ratio for gas material balance analysis, [psi].")]
    [Memoized]
    public static double PoverZ(
        [ExcelUDFParameter(UnicodeName = "P", Description = "Current reservoir pressure, [psi].")] double p,
        [ExcelUDFParameter(UnicodeName = "z", Description = "Gas compressibility factor, [dimensionless].")] double z)
        => GasMaterialBalance.PoverZ(p, z);

    /// <summary>
    /// Takes the initial pressure as well as the current one because, per its description, it
    /// corrects for formation and water compressibility. ce is in 1/psi.
    /// </summary>
    [ExcelUDF(UnicodeName = "PO.MBE.Gas.ModPz", Description = "Calculates modified p/z for geopressured reservoirs, [psi]. Accounts for formation/water compressibility.")]
    [Memoized]
    public static double ModifiedPoverZ(
        [ExcelUDFParameter(UnicodeName = "P", Description = "Current reservoir pressure, [psi].")] double p,
        [ExcelUDFParameter(UnicodeName = "z", Description = "Gas compressibility factor, [dimensionless].")] double z,
        [ExcelUDFParameter(UnicodeName = "Pi", Description = "Initial reservoir pressure, [psi].")] double pi,
        [ExcelUDFParameter(UnicodeName = "ce", Description = "Effective compressibility, [1/psi].")] double ce)
        => GasMaterialBalance.ModifiedPoverZ(p, z, pi, ce);

    /// <summary>
    /// Works from the initial state and one current survey, so an error in any single reading
    /// passes straight into G. The regression variant spreads such errors over many surveys.
    /// </summary>
    [ExcelUDF(UnicodeName = "PO.MBE.Gas.OGIP", Description = "Estimates OGIP using standard p/z method, [scf]. Assumes volumetric depletion.")]
    [Memoized]
    public static double EstimateOGIP(
        [ExcelUDFParameter(UnicodeName = "P", Description = "Current reservoir pressure, [psi].")] double p,
        [ExcelUDFParameter(UnicodeName = "z", Description = "Current gas compressibility factor.")] double z,
        [ExcelUDFParameter(UnicodeName = "Pi", Description = "Initial reservoir pressure, [psi].")] double pi,
        [ExcelUDFParameter(UnicodeName = "zi", Description = "Initial gas compressibility factor.")] double zi,
        [ExcelUDFParameter(UnicodeName = "Gp", Description = "Cumulative gas production, [scf].")] double Gp)
        => GasMaterialBalance.EstimateOGIP(p, z, pi, zi, Gp);

    /// <summary>
    /// The three ranges are read as one survey per position. A line needs at least two surveys with
    /// different Gp to have a slope. For example, p/z of 5000 at Gp = 0 and 4000 at Gp = 1e9 gives
    /// a slope of -1e-6 per scf, which reaches p/z = 0 at Gp = 5e9 scf.
    /// </summary>
    [ExcelUDF(UnicodeName = "PO.MBE.Gas.OGIP.Reg", Description =
        "Estimates original gas in place from a least-squares straight line through p/z against Gp, " +
        "extrapolated to p/z = 0, in the unit of Gp, [scf].")]
    [Memoized]
    public static double EstimateOGIPRegression(
        [ExcelUDFParameter(UnicodeName = "P", Description = "Reservoir pressure at each survey, [psi].")] double[] p,
        [ExcelUDFParameter(UnicodeName = "z", Description = "Gas compressibility factor at each survey, [dimensionless].")] double[] z,
        [ExcelUDFParameter(UnicodeName = "Gp", Description = "Cumulative gas produced at each survey, at least 2 surveys spread in Gp, [scf].")] double[] Gp)
        => GasMaterialBalance.EstimateOGIPRegression(p, z, Gp);

    /// <summary>
    /// Takes the same inputs as EstimateOGIP plus ce, in 1/psi, for the modified p/z form.
    /// </summary>
    [ExcelUDF(UnicodeName = "PO.MBE.Gas.ModOGIP", Description = "Estimates OGIP using modified p/z for geopressured reservoirs, [scf].")]
    [Memoized]
    public static double EstimateOGIPModified(
        [ExcelUDFParameter(UnicodeName = "P", Description = "Current reservoir pressure, [psi].")] double p,
        [ExcelUDFParameter(UnicodeName = "z", Description = "Current gas compressibility factor.")] double z,
        [ExcelUDFParameter(UnicodeName = "Pi", Description = "Initial reservoir pressure, [psi].")] double pi,
        [ExcelUDFParameter(UnicodeName = "zi", Description = "Initial gas compressibility factor.")] double zi,
        [ExcelUDFParameter(UnicodeName = "Gp", Description = "Cumulative gas production, [scf].")] double Gp,
        [ExcelUDFParameter(UnicodeName = "ce", Description = "Effective compressibility, [1/psi].")] double ce)
        => GasMaterialBalance.EstimateOGIPModified(p, z, pi, zi, Gp, ce);

    /// <summary>
    /// z belongs to the pressure being predicted, which is still unknown, and this wrapper does not
    /// iterate. A sheet that needs consistency must re-evaluate z at the returned pressure and call
    /// again until the result settles.
    /// </summary>
    [ExcelUDF(UnicodeName = "PO.MBE.Gas.PredP", Description = "Predicts reservoir pressure at given cumulative production, [psi].")]
    [Memoized]
    public static double PredictPressure(
        [ExcelUDFParameter(UnicodeName = "G", Description = "Original gas in place, [scf].")] double G,
        [ExcelUDFParameter(UnicodeName = "Gp", Description = "Cumulative gas production, [scf].")] double Gp,
        [ExcelUDFParameter(UnicodeName = "Pi", Description = "Initial reservoir pressure, [psi].")] double pi,
        [ExcelUDFParameter(UnicodeName = "zi", Description = "Initial gas compressibility factor.")] double zi,
        [ExcelUDFParameter(UnicodeName = "z", Description = "Estimated z-factor at predicted pressure.")] double z)
        => GasMaterialBalance.PredictPressure(G, Gp, pi, zi, z);

    /// <summary>
    /// This is the inverse of PredictPressure, and here z is known because the pressure is an
    /// input.
    /// </summary>
    [ExcelUDF(UnicodeName = "PO.MBE.Gas.PredGp", Description = "Predicts cumulative production at given reservoir pressure, [scf].")]
    [Memoized]
    public static double PredictProduction(
        [ExcelUDFParameter(UnicodeName = "G", Description = "Original gas in place, [scf].")] double G,
        [ExcelUDFParameter(UnicodeName = "P", Description = "Reservoir pressure, [psi].")] double p,
        [ExcelUDFParameter(UnicodeName = "z", Description = "Gas compressibility factor at p.")] double z,
        [ExcelUDFParameter(UnicodeName = "Pi", Description = "Initial reservoir pressure, [psi].")] double pi,
        [ExcelUDFParameter(UnicodeName = "zi", Description = "Initial gas compressibility factor.")] double zi)
        => GasMaterialBalance.PredictProduction(G, p, z, pi, zi);

    [ExcelUDF(UnicodeName = "PO.MBE.Gas.RF", Description = "Calculates recovery factor for a gas reservoir, [fraction].")]
    [Memoized]
    public static double RecoveryFactor(
        [ExcelUDFParameter(UnicodeName = "G", Description = "Original gas in place, [scf].")] double G,
        [ExcelUDFParameter(UnicodeName = "Gp", Description = "Cumulative gas production, [scf].")] double Gp)
        => GasMaterialBalance.RecoveryFactor(G, Gp);

    /// <summary>
    /// Uses only the initial and abandonment states, not G or Gp, so it can be evaluated before any
    /// production data exist.
    /// </summary>
    [ExcelUDF(UnicodeName = "PO.MBE.Gas.URF", Description = "Calculates ultimate recovery factor based on abandonment pressure, [fraction].")]
    [Memoized]
    public static double UltimateRecoveryFactor(
        [ExcelUDFParameter(UnicodeName = "Pi", Description = "Initial reservoir pressure, [psi].")] double pi,
        [ExcelUDFParameter(UnicodeName = "zi", Description = "Initial gas compressibility factor.")] double zi,
        [ExcelUDFParameter(UnicodeName = "pa", Description = "Abandonment pressure, [psi].")] double pa,
        [ExcelUDFParameter(UnicodeName = "za", Description = "Gas compressibility factor at abandonment.")] double za)
        => GasMaterialBalance.UltimateRecoveryFactor(pi, zi, pa, za);
}
