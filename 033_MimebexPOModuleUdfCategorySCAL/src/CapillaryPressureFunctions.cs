/*
 * Turns three capillary pressure models into spreadsheet functions. Each function builds a new
 * model object from its own arguments and returns one call on it, so no state is shared between
 * cells. Brooks-Corey and Van Genuchten come as pairs that go from saturation to pressure and
 * back, while the Leverett pair goes between pressure and the dimensionless J value. Inputs are
 * passed through unchecked, so out-of-range values meet whatever the model classes do with them.
 */
using Mimebex.Excel.Functions.Core;
using Mimebex.Engineering.SCAL.CapillaryPressure;


namespace Mimebex.PO.Module.Udf.Category.SCAL;

/// <summary>
/// Stateless holder; each public method carries an ExcelUDF attribute whose UnicodeName is the name
/// used on the worksheet.
/// </summary>
public static class CapillaryPressureFunctions
{
    #region Brooks-Corey
    /// <summary>
    /// The worksheet takes Sw first, but the constructor wants Swi, Pd and lambda, and Sw goes only
    /// to Pc. By the description's formula, Pd = 5 and lambda = 2 at Se = 0.25 give 5 × 0.25^(-0.5)
    /// = 5 × 2 = 10 psi.
    /// </summary>
    [ExcelUDF(
            UnicodeName = "PO.SCAL.BrooksCorey.Pc",
            Description = "Brooks-Corey capillary pressure, [psi]. Pc = Pd × Se^(-1/λ)."
        )]
    public static double BrooksCorey_Pc(
        [ExcelUDFParameter(
            UnicodeName = "Sw",
            Description = "Water saturation, [fraction]."
        )] double Sw,

        [ExcelUDFParameter(
            UnicodeName = "Swi",
            Description = "Irreducible water saturation, [fraction]."
        )] double Swi,

        [ExcelUDFParameter(
            UnicodeName = "Pd",
            Description = "Displacement (entry) pressure, [psi]."
        )] double Pd,

        [ExcelUDFParameter(
            UnicodeName = "lambda",
            Description = "Pore size distribution index, typically 0.5-6, [dimensionless]."
        )] double lambda
    )
    {
        // A new model per call keeps cells independent; nothing is cached in this class.
        return new BrooksCoreyCapPress(Swi, Pd, lambda).Pc(Sw);
    }

    /// <summary>
    /// Inverse of BrooksCorey_Pc, with the same constructor arguments in the same order. Change
    /// both together so a matching pair of cells describes one curve.
    /// </summary>
    [ExcelUDF(
        UnicodeName = "PO.SCAL.BrooksCorey.Sw",
        Description = "Brooks-Corey saturation from capillary pressure, [fraction]. Inverse of Pc function."
    )]
    public static double BrooksCorey_Sw(
        [ExcelUDFParameter(
            UnicodeName = "Pc",
            Description = "Capillary pressure, [psi]."
        )] double Pc,

        [ExcelUDFParameter(
            UnicodeName = "Swi",
            Description = "Irreducible water saturation, [fraction]."
        )] double Swi,

        [ExcelUDFParameter(
            UnicodeName = "Pd",
            Description = "Displacement (entry) pressure, [psi]."
        )] double Pd,

        [ExcelUDFParameter(
            UnicodeName = "lambda",
            Description = "Pore size distribution index, [dimensionless]."
        )] double lambda
    )
    {
        // Pc is the only per-call value; Swi, Pd and lambda fix the curve.
        return new BrooksCoreyCapPress(Swi, Pd, lambda).Sw(Pc);
    }
    #endregion

    #region Van Genuchten
    /// <summary>
    /// The exponent m in the description is not an argument here, so only Swi, alpha and n reach
    /// the constructor, in that order.
    /// </summary>
    [ExcelUDF(
        UnicodeName = "PO.SCAL.VanGenuchten.Pc",
        Description = "Van Genuchten capillary pressure, [psi]. Se = [1 + (αPc)^n]^(-m)."
    )]
    public static double VanGenuchten_Pc(
        [ExcelUDFParameter(
            UnicodeName = "Sw",
            Description = "Water saturation, [fraction]."
        )] double Sw,

        [ExcelUDFParameter(
            UnicodeName = "Swi",
            Description = "Irreducible water saturation, [fraction]."
        )] double Swi,

        [ExcelUDFParameter(
            UnicodeName = "alpha",
            Description = "Fitting parameter, typically 0.001-1, [1/psi]."
        )] double alpha,

        [ExcelUDFParameter(
            UnicodeName = "n",
            Description = "Pore size distribution parameter, greater than 1, [dimensionless]."
        )] double n
    )
    {
        // Sw is passed to Pc after construction, as in the Brooks-Corey pair.
        return new VanGenuchtenCapPress(Swi, alpha, n).Pc(Sw);
    }

    /// <summary>
    /// Inverse of VanGenuchten_Pc; keep its constructor arguments in step with that method.
    /// </summary>
    [ExcelUDF(
        UnicodeName = "PO.SCAL.VanGenuchten.Sw",
        Description = "Van Genuchten saturation from capillary pressure, [fraction]. Inverse of Pc function."
    )]
    public static double VanGenuchten_Sw(
        [ExcelUDFParameter(
            UnicodeName = "Pc",
            Description = "Capillary pressure, [psi]."
        )] double Pc,

        [ExcelUDFParameter(
            UnicodeName = "Swi",
            Description = "Irreducible water saturation, [fraction]."
        )] double Swi,

        [ExcelUDFParameter(
            UnicodeName = "alpha",
            Description = "Fitting parameter, [1/psi]."
        )] double alpha,

        [ExcelUDFParameter(
            UnicodeName = "n",
            Description = "Pore size distribution parameter, [dimensionless]."
        )] double n
    )
    {
        return new VanGenuchtenCapPress(Swi, alpha, n).Sw(Pc);
    }
    #endregion

    #region Leverett J-Function
    /// <summary>
    /// The contact angle arrives in degrees, and the model receives its cosine rather than the
    /// angle. k, phi and IFT pass through as entered.
    /// </summary>
    [ExcelUDF(
        UnicodeName = "PO.SCAL.Leverett.J",
        Description = "Leverett J-function, [dimensionless]. J = (Pc/σcosθ) × √(k/φ)."
    )]
    public static double Leverett_J(
        [ExcelUDFParameter(
            UnicodeName = "Pc",
            Description = "Capillary pressure, [psi]."
        )] double Pc,

        [ExcelUDFParameter(
            UnicodeName = "K",
            Description = "Permeability, [mD]."
        )] double k,

        [ExcelUDFParameter(
            UnicodeName = "porosity",
            Description = "Porosity, [fraction]."
        )] double phi,

        [ExcelUDFParameter(
            UnicodeName = "IFT",
            Description = "Interfacial tension, typically ~30 for oil-water, [dyne/cm]."
        )] double IFT,

        [ExcelUDFParameter(
            UnicodeName = "theta",
            Description = "Contact angle, [dega]."
        )] double theta
    )
    {
        // Converts degrees to radians, then takes the cosine. For example, 60 gives π/3 and 0.5,
        // and 0 gives 1. An angle of 90 gives about 6e-17 rather than exactly 0 because π is not
        // exact in floating point, and angles above 90 give a negative cosine.
        var cosTheta = Math.Cos(theta * Math.PI / 180.0);
        return new LeverettJFunction(k, phi, IFT, cosTheta).J(Pc);
    }

    /// <summary>
    /// Inverse of Leverett_J, built the same way, so the two angle conversions must stay identical.
    /// </summary>
    [ExcelUDF(
        UnicodeName = "PO.SCAL.Leverett.Pc",
        Description = "Capillary pressure from J-function, [psi]. Pc = J × σcosθ × √(φ/k)."
    )]
    public static double Leverett_Pc(
        [ExcelUDFParameter(
            UnicodeName = "J",
            Description = "Leverett J-function value, [dimensionless]."
        )] double J,

        [ExcelUDFParameter(
            UnicodeName = "K",
            Description = "Permeability, [mD]."
        )] double k,

        [ExcelUDFParameter(
            UnicodeName = "porosity",
            Description = "Porosity, [fraction]."
        )] double phi,

        [ExcelUDFParameter(
            UnicodeName = "IFT",
            Description = "Interfacial tension, [dyne/cm]."
        )] double IFT,

        [ExcelUDFParameter(
            UnicodeName = "theta",
            Description = "Contact angle, [dega]."
        )] double theta
    )
    {
        var cosTheta = Math.Cos(theta * Math.PI / 180.0);
        // J is the per-call value; the model holds k, phi, IFT and the cosine.
        return new LeverettJFunction(k, phi, IFT, cosTheta).Pc(J);
    }
    #endregion
}
