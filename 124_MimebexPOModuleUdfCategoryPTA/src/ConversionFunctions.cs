#nullable disable
using System.Diagnostics.CodeAnalysis;
using Mimebex.Excel.Functions.Core;
using Mimebex.Engineering.PTA;
using MathFuncs = Mimebex.Engineering.PTA.MathFunctions;
namespace Mimebex.PO.Module.Udf.Category.PTA;
public static class ConversionFunctions
{
    #region to dimensionless

    /// <summary>
    /// Calculates dimensionless pressure.
    /// </summary>
    /// <param name="P">Pressure [psi].</param>
    /// <param name="Pi">Reservoir pressure. Usually it is pressure at time 0. [psi].</param>
    /// <param name="q">Flowrate of produced/injected fluids at surface conditions. Negative values for produced fluids. [bbl/d].</param>
    /// <param name="h">Net pay thickness. [ft].</param>
    /// <param name="k">Reservoir permeability. [mD].</param>
    /// <param name="mu">Viscosity. [cP].</param>
    /// <param name="B">Formation volume factor. [bbl/STB].</param>
    /// <returns>Dimensionless pressure [dimensionless].</returns>
    [ExcelUDF(UnicodeName = "PO.PTA.ToDim.PD", Description = "Converts pressure drop to dimensionless pressure, [dimensionless].")]
    public static double ToDimPD(
        [ExcelUDFParameter(UnicodeName = "P", Description = "Pressure, [psi].")] double P,
        [ExcelUDFParameter(UnicodeName = "Pi", Description = "Original reservoir pressure, [psi].")] double Pi,
        [ExcelUDFParameter(UnicodeName = "q", Description = "Flow rate at surface, [bbl/d].")] double q,
        [ExcelUDFParameter(UnicodeName = "K", Description = "Matrix permeability, [mD].")] double k,
        [ExcelUDFParameter(UnicodeName = "h", Description = "Net pay thickness, [ft].")] double h,
        [ExcelUDFParameter(UnicodeName = "B", Description = "Formation volume factor, [bbl/STB].")] double B,
        [ExcelUDFParameter(UnicodeName = "Ul", Description = "Viscosity, [cP].")] double mu
        ) => MathFuncs.Dimensionless.Pressure(P, Pi, q, k, h, B, mu);

    /// <summary>
    /// Calculates dimensionless time.
    /// </summary>
    /// <param name="t">Time [h].</param>
    /// <param name="k">Matrix permeability [mD].</param>
    /// <param name="poro">Porosity fraction.</param>
    /// <param name="mu">Viscosity [cP].</param>
    /// <param name="ct">Total compressibility  [1/psi].</param>
    /// <param name="rw">Wellbore radius [ft].</param>
    /// <returns>Dimensionless time.</returns>
    [ExcelUDF(UnicodeName = "PO.PTA.ToDim.tD", Description = "Converts elapsed time to dimensionless time, [dimensionless].")]
    public static double ToDimtD(
        [ExcelUDFParameter(UnicodeName = "t", Description = "Elapsed time, [h].")] double t,
        [ExcelUDFParameter(UnicodeName = "K", Description = "Matrix permeability, [mD].")] double k,
        [ExcelUDFParameter(UnicodeName = "porosity", Description = "Porosity, [fraction].")] double poro,
        [ExcelUDFParameter(UnicodeName = "Ul", Description = "Viscosity, [cP].")] double mu,
        [ExcelUDFParameter(UnicodeName = "Ct", Description = "Total compressibility, [1/psi].")] double ct,
        [ExcelUDFParameter(UnicodeName = "Rw", Description = "Wellbore radius, [ft].")] double rw
        ) => MathFuncs.Dimensionless.Time(t, k, poro, mu, ct, rw);

    /// <summary>
    /// Calculates dimensionless radius/distance (the same).
    /// </summary>
    /// <param name="r">The current radius/distance [ft].</param>
    /// <param name="rw">Wellbore radius [ft].</param>
    /// <returns>Dimensionless radius/distance.</returns>
    [ExcelUDF(UnicodeName = "PO.PTA.ToDim.rD", Description = "Converts radial distance to dimensionless radius, [dimensionless].")]
    [Memoized]
    public static double ToDimrD(
        [ExcelUDFParameter(UnicodeName = "r", Description = "Distance from the center of wellbore, [ft].")] double r,
        [ExcelUDFParameter(UnicodeName = "Rw", Description = "Wellbore radius, [ft].")] double rw
        ) => MathFuncs.Dimensionless.Radius(r, rw);

    /// <summary>
    /// Calculates dimensionless linear distance.
    /// </summary>
    /// <param name="l">Linear distance [ft].</param>
    /// <param name="rw">Wellbore radius [ft].</param>
    /// <returns>Dimensionless Distance.</returns>
    [ExcelUDF(UnicodeName = "PO.PTA.ToDim.LD", Description = "Converts linear distance to dimensionless distance, [dimensionless].")]
    [Memoized]
    public static double ToDimLD(
        [ExcelUDFParameter(UnicodeName = "L", Description = "Distance from the center of wellbore, [ft].")] double l,
        [ExcelUDFParameter(UnicodeName = "Rw", Description = "Wellbore radius, [ft].")] double rw
        ) => MathFuncs.Dimensionless.Distance(l, rw);

    /// <summary>
    /// Calculates dimensionless wellbore storage cefficient.
    /// </summary>
    /// <param name="C">Wellbore storage cefficient [bbl/psi].</param>
    /// <param name="poro">Porosity fraction.</param>
    /// <param name="ct">Total compressibility  [1/psi].</param>
    /// <param name="h">Net pay thickness [ft].</param>
    /// <param name="rw">Wellbore radius [ft].</param>
    /// <returns>Dimensionless wellbore storage cefficient.</returns>
    [ExcelUDF(UnicodeName = "PO.PTA.ToDim.CD", Description = "Converts wellbore storage coefficient to dimensionless storage, [dimensionless].")]
    public static double ToDimCD(
        [ExcelUDFParameter(UnicodeName = "C", Description = "Wellbore storage coefficient, [bbl/psi].")] double C,
        [ExcelUDFParameter(UnicodeName = "porosity", Description = "Porosity, [fraction].")] double poro,
        [ExcelUDFParameter(UnicodeName = "Ct", Description = "Total compressibility, [1/psi].")] double ct,
        [ExcelUDFParameter(UnicodeName = "h", Description = "Net pay thickness, [ft].")] double h,
        [ExcelUDFParameter(UnicodeName = "Rw", Description = "Wellbore radius, [ft].")] double rw
        ) => MathFuncs.Dimensionless.WellboreStorageCoefficient(C, poro, ct, h, rw);
    #endregion

    #region from dimensionless

    /// <summary>
    /// Calculates pressure drop.
    /// </summary>
    /// <param name="pd">Dimensionless pressure [dimensionless].</param>
    /// <param name="q">Flowrate of produced/injected fluids at surface conditions. [bbl/d].</param>
    /// <param name="k">Reservoir permeability. [mD].</param>
    /// <param name="h">Net pay thickness. [ft].</param>
    /// <param name="B">Formation volume factor. [bbl/STB].</param>
    /// <param name="mu">Viscosity. [cP].</param>
    /// <returns>Pressure drop [psi].</returns>
    [ExcelUDF(UnicodeName = "PO.PTA.FromDim.dP", Description = "Converts dimensionless pressure to pressure drop, [psi].")]
    public static double FromDimdP(
        [ExcelUDFParameter(UnicodeName = "PD", Description = "Dimensionless pressure, [dimensionless].")] double pd,
        [ExcelUDFParameter(UnicodeName = "q", Description = "Flow rate at surface, [bbl/d].")] double q,
        [ExcelUDFParameter(UnicodeName = "K", Description = "Matrix permeability, [mD].")] double k,
        [ExcelUDFParameter(UnicodeName = "h", Description = "Net pay thickness, [ft].")] double h,
        [ExcelUDFParameter(UnicodeName = "B", Description = "Formation volume factor, [bbl/STB].")] double B,
        [ExcelUDFParameter(UnicodeName = "Ul", Description = "Viscosity, [cP].")] double mu
        ) => MathFuncs.Dimensionless.PressureDrop(pd, q, k, h, B, mu);

    /// <summary>
    /// Calculates elapsed time.
    /// </summary>
    /// <param name="td">Dimensionless time [dimensionless].</param>
    /// <param name="k">Matrix permeability [mD].</param>
    /// <param name="poro">Porosity fraction.</param>
    /// <param name="mu">Viscosity [cP].</param>
    /// <param name="ct">Total compressibility  [1/psi].</param>
    /// <param name="rw">Wellbore radius [ft].</param>
    /// <returns>Elapsed time.</returns>
    [ExcelUDF(UnicodeName = "PO.PTA.FromDim.t", Description = "Converts dimensionless time to elapsed time, [h].")]
    public static double FromDimt(
        [ExcelUDFParameter(UnicodeName = "tD", Description = "Dimensionless time, [dimensionless].")] double td,
        [ExcelUDFParameter(UnicodeName = "K", Description = "Matrix permeability, [mD].")] double k,
        [ExcelUDFParameter(UnicodeName = "porosity", Description = "Porosity, [fraction].")] double poro,
        [ExcelUDFParameter(UnicodeName = "Ul", Description = "Viscosity, [cP].")] double mu,
        [ExcelUDFParameter(UnicodeName = "Ct", Description = "Total compressibility, [1/psi].")] double ct,
        [ExcelUDFParameter(UnicodeName = "Rw", Description = "Wellbore radius, [ft].")] double rw
        ) => MathFuncs.Dimensionless.ElapsedTime(td, k, poro, mu, ct, rw);

    /// <summary>
    /// Calculates radial distance.
    /// </summary>
    /// <param name="rd">Dimensionless radial distance [dimensionless].</param>
    /// <param name="rw">Wellbore radius [ft].</param>
    /// <returns>Radial distance.</returns>
    [ExcelUDF(UnicodeName = "PO.PTA.FromDim.r", Description = "Converts dimensionless radius to radial distance, [ft].")]
    [Memoized]
    public static double FromDimr(
        [ExcelUDFParameter(UnicodeName = "rD", Description = "Dimensionless radius, [dimensionless].")] double rd,
        [ExcelUDFParameter(UnicodeName = "Rw", Description = "Wellbore radius, [ft].")] double rw
        ) => MathFuncs.Dimensionless.RadialDistance(rd, rw);

    /// <summary>
    /// Calculates linear distance.
    /// </summary>
    /// <param name="ld">Dimensionless linear distance [dimensionless].</param>
    /// <param name="rw">Wellbore radius [ft].</param>
    /// <returns>Linear distance.</returns>
    [ExcelUDF(UnicodeName = "PO.PTA.FromDim.L", Description = "Converts dimensionless distance to linear distance, [ft].")]
    [Memoized]
    public static double FromDimL(
        [ExcelUDFParameter(UnicodeName = "LD", Description = "Dimensionless distance, [dimensionless].")] double ld,
        [ExcelUDFParameter(UnicodeName = "Rw", Description = "Wellbore radius, [ft].")] double rw
        ) => MathFuncs.Dimensionless.LinearDistance(ld, rw);

    /// <summary>
    /// Calculates wellbore storage cefficient.
    /// </summary>
    /// <param name="cd">Dimensionless wellbore storage cefficient [dimensionless].</param>
    /// <param name="poro">Porosity fraction.</param>
    /// <param name="ct">Total compressibility  [1/psi].</param>
    /// <param name="h">Net pay thickness [ft].</param>
    /// <param name="rw">Wellbore radius [ft].</param>
    /// <returns>Wellbore storage cefficient [bbl/psi].</returns>
    [ExcelUDF(UnicodeName = "PO.PTA.FromDim.C", Description = "Converts dimensionless storage to wellbore storage coefficient, [bbl/psi].")]
    public static double FromDimC(
        [ExcelUDFParameter(UnicodeName = "CD", Description = "Dimensionless wellbore storage, [dimensionless].")] double cd,
        [ExcelUDFParameter(UnicodeName = "porosity", Description = "Porosity, [fraction].")] double poro,
        [ExcelUDFParameter(UnicodeName = "Ct", Description = "Total compressibility, [1/psi].")] double ct,
        [ExcelUDFParameter(UnicodeName = "h", Description = "Net pay thickness, [ft].")] double h,
        [ExcelUDFParameter(UnicodeName = "Rw", Description = "Wellbore radius, [ft].")] double rw
        ) => MathFuncs.Dimensionless.StorageCoefficient(cd, poro, ct, h, rw);
    #endregion
}
