using System.Diagnostics.CodeAnalysis;
using Mimebex.Excel.Functions.Core;
using Mimebex.Engineering.PTA;
using MathFuncs = Mimebex.Engineering.PTA.MathFunctions;
namespace Mimebex.PO.Module.Udf.Category.PTA;
/// <summary>
/// Methods for calculating dimensionless pressures and FD models.
/// </summary>
public static class PdModelsFunctions
{
    #region Infinite Homogeneous Reservoir
    /// <summary>
    /// Calculates the dimensionless pressure using line source solution.
    /// </summary>
    /// <param name="td">Dimensionless time.</param>
    /// <param name="rd">Dimensionless radius/distance (the same).</param>
    /// <returns>Dimensionless pressure.</returns>
    [ExcelUDF(UnicodeName = "PO.PTA.PD.LSS", Description = "Calculates dimensionless pressure using line source solution in infinite homogeneous reservoir, [dimensionless].")]
    [Memoized]
    public static double PdLss(
        [ExcelUDFParameter(UnicodeName = "tD", Description = "Dimensionless time, [dimensionless].")] double td,
        [ExcelUDFParameter(UnicodeName = "rD", Description = "Dimensionless radius, [dimensionless].")] double rd)
        => MathFuncs.InfiniteHomogeneousReservoir.Pd(td, rd);

    /// <summary>
    /// Calculates dimensionless wellbore pressure drop for vertical well in infinite homogeneous reservoir without any model.
    /// </summary>
    /// <param name="td">Dimensionless time.</param>
    /// <param name="cd">Dimensionless wellbore storage.</param>
    /// <param name="skinFactor">Skin factor.</param>
    /// <returns>Dimensionless wellbore pressure drop.</returns>
    [ExcelUDF(UnicodeName = "PO.PTA.PD.VW", Description = "Calculates dimensionless wellbore pressure drop for vertical well in infinite homogeneous reservoir, [dimensionless].")]
    public static double PdVW(
        [ExcelUDFParameter(UnicodeName = "tD", Description = "Dimensionless time, [dimensionless].")] double td,
        [ExcelUDFParameter(UnicodeName = "CD", Description = "Dimensionless wellbore storage, [dimensionless].")] double cd,
        [ExcelUDFParameter(UnicodeName = "S", Description = "Skin factor, [dimensionless].")] double skinFactor
        ) => MathFuncs.InfiniteHomogeneousReservoir.PwdR(td, cd, skinFactor);

    /// <summary>
    /// Calculates dimensionless wellbore pressure drop for vertical well in infinite homogeneous reservoir with <b>linear sealing fault boundary</b>.
    /// </summary>
    /// <param name="td">Dimensionless time.</param>
    /// <param name="cd">Dimensionless wellbore storage.</param>
    /// <param name="skinFactor">Skin factor.</param>
    /// <param name="Ld">Dimensionless distance to boundary.</param>
    /// <returns>Dimensionless wellbore pressure drop.</returns>
    [ExcelUDF(UnicodeName = "PO.PTA.PD.VW.LinSealF", Description = "Calculates dimensionless wellbore pressure drop for vertical well in infinite homogeneous reservoir with linear sealing fault boundary, [dimensionless].")]
    [Memoized]
    public static double PdVWLinSealF(
        [ExcelUDFParameter(UnicodeName = "tD", Description = "Dimensionless time, [dimensionless].")] double td,
        [ExcelUDFParameter(UnicodeName = "CD", Description = "Dimensionless wellbore storage, [dimensionless].")] double cd,
        [ExcelUDFParameter(UnicodeName = "S", Description = "Skin factor, [dimensionless].")] double skinFactor,
        [ExcelUDFParameter(UnicodeName = "LD", Description = "Dimensionless distance to boundary, [dimensionless].")] double Ld)
        => MathFuncs.InfiniteHomogeneousReservoir.PwdR(td, cd, skinFactor) + MathFuncs.OuterBoundaries.PwDbLinearSealingFault(td, Ld);

    /// <summary>
    /// Calculates dimensionless wellbore pressure drop for vertical well in infinite homogeneous reservoir with <b>linear constant pressure boundary</b>.
    /// </summary>
    /// <param name="td">Dimensionless time.</param>
    /// <param name="cd">Dimensionless wellbore storage.</param>
    /// <param name="skinFactor">Skin factor.</param>
    /// <param name="Ld">Dimensionless distance to boundary.</param>
    /// <returns>Dimensionless wellbore pressure drop.</returns>
    [ExcelUDF(UnicodeName = "PO.PTA.PD.VW.LinConP", Description = "Calculates dimensionless wellbore pressure drop for vertical well in infinite homogeneous reservoir with linear constant pressure boundary, [dimensionless].")]
    [Memoized]
    public static double PdVWLinConP(
        [ExcelUDFParameter(UnicodeName = "tD", Description = "Dimensionless time, [dimensionless].")] double td,
        [ExcelUDFParameter(UnicodeName = "CD", Description = "Dimensionless wellbore storage, [dimensionless].")] double cd,
        [ExcelUDFParameter(UnicodeName = "S", Description = "Skin factor, [dimensionless].")] double skinFactor,
        [ExcelUDFParameter(UnicodeName = "LD", Description = "Dimensionless distance to boundary, [dimensionless].")] double Ld)
        => MathFuncs.InfiniteHomogeneousReservoir.PwdR(td, cd, skinFactor) + MathFuncs.OuterBoundaries.PwDbLinearConstantPressure(td, Ld);

    /// <summary>
    /// Calculates dimensionless wellbore pressure drop for vertical well in infinite homogeneous reservoir with <b>perpendicular sealing faults boundary</b>.
    /// </summary>
    /// <param name="td">Dimensionless time.</param>
    /// <param name="cd">Dimensionless wellbore storage.</param>
    /// <param name="skinFactor">Skin factor.</param>
    /// <param name="Ld1">Dimensionless distance to boundary 1.</param>
    /// <param name="Ld2">Dimensionless distance to boundary 2.</param>
    /// <returns>Dimensionless wellbore pressure drop.</returns>
    [ExcelUDF(UnicodeName = "PO.PTA.PD.VW.PerpSealF", Description = "Calculates dimensionless wellbore pressure drop for vertical well in infinite homogeneous reservoir with perpendicular sealing faults boundary, [dimensionless].")]
    public static double PdVWPerpSealF(
        [ExcelUDFParameter(UnicodeName = "tD", Description = "Dimensionless time, [dimensionless].")] double td,
        [ExcelUDFParameter(UnicodeName = "CD", Description = "Dimensionless wellbore storage, [dimensionless].")] double cd,
        [ExcelUDFParameter(UnicodeName = "S", Description = "Skin factor, [dimensionless].")] double skinFactor,
        [ExcelUDFParameter(UnicodeName = "LD1", Description = "Dimensionless distance to boundary 1, [dimensionless].")] double Ld1,
        [ExcelUDFParameter(UnicodeName = "LD2", Description = "Dimensionless distance to boundary 2, [dimensionless].")] double Ld2
        ) => MathFuncs.InfiniteHomogeneousReservoir.PwdR(td, cd, skinFactor) + MathFuncs.OuterBoundaries.PwDbPerpendicularSealingFaults(td, Ld1, Ld2);

    /// <summary>
    /// Calculates dimensionless wellbore pressure drop for vertical well in infinite homogeneous reservoir with <b>perpendicular constant pressures boundary</b>.
    /// </summary>
    /// <param name="td">Dimensionless time.</param>
    /// <param name="cd">Dimensionless wellbore storage.</param>
    /// <param name="skinFactor">Skin factor.</param>
    /// <param name="Ld1">Dimensionless distance to boundary 1.</param>
    /// <param name="Ld2">Dimensionless distance to boundary 2.</param>
    /// <returns>Dimensionless wellbore pressure drop.</returns>
    [ExcelUDF(UnicodeName = "PO.PTA.PD.VW.PerpConP", Description = "Calculates dimensionless wellbore pressure drop for vertical well in infinite homogeneous reservoir with perpendicular constant pressures boundary, [dimensionless].")]
    public static double PdVWPerpConP(
        [ExcelUDFParameter(UnicodeName = "tD", Description = "Dimensionless time, [dimensionless].")] double td,
        [ExcelUDFParameter(UnicodeName = "CD", Description = "Dimensionless wellbore storage, [dimensionless].")] double cd,
        [ExcelUDFParameter(UnicodeName = "S", Description = "Skin factor, [dimensionless].")] double skinFactor,
        [ExcelUDFParameter(UnicodeName = "LD1", Description = "Dimensionless distance to boundary 1, [dimensionless].")] double Ld1,
        [ExcelUDFParameter(UnicodeName = "LD2", Description = "Dimensionless distance to boundary 2, [dimensionless].")] double Ld2
        ) => MathFuncs.InfiniteHomogeneousReservoir.PwdR(td, cd, skinFactor) + MathFuncs.OuterBoundaries.PwDbPerpendicularConstantPressures(td, Ld1, Ld2);

    /// <summary>
    /// Calculates dimensionless wellbore pressure drop for vertical well in infinite homogeneous reservoir
    /// with <b>perpendicular mixed boundaries</b> (boundary 1 - fault, boundary 2 - constant pressure).
    /// </summary>
    /// <param name="td">Dimensionless time.</param>
    /// <param name="cd">Dimensionless wellbore storage.</param>
    /// <param name="skinFactor">Skin factor.</param>
    /// <param name="Ld1">Dimensionless distance to boundary 1.</param>
    /// <param name="Ld2">Dimensionless distance to boundary 2.</param>
    /// <returns>Dimensionless wellbore pressure drop.</returns>
    [ExcelUDF(UnicodeName = "PO.PTA.PD.VW.PerpMix", Description = "Calculates dimensionless wellbore pressure drop for vertical well in infinite homogeneous reservoir with perpendicular mixed boundaries (boundary 1 - fault, boundary 2 - constant pressure), [dimensionless].")]
    public static double PdVWPerpMix(
        [ExcelUDFParameter(UnicodeName = "tD", Description = "Dimensionless time, [dimensionless].")] double td,
        [ExcelUDFParameter(UnicodeName = "CD", Description = "Dimensionless wellbore storage, [dimensionless].")] double cd,
        [ExcelUDFParameter(UnicodeName = "S", Description = "Skin factor, [dimensionless].")] double skinFactor,
        [ExcelUDFParameter(UnicodeName = "LD1", Description = "Dimensionless distance to boundary 1, [dimensionless].")] double Ld1,
        [ExcelUDFParameter(UnicodeName = "LD2", Description = "Dimensionless distance to boundary 2, [dimensionless].")] double Ld2
        ) => MathFuncs.InfiniteHomogeneousReservoir.PwdR(td, cd, skinFactor) + MathFuncs.OuterBoundaries.PwDbPerpendicularMixedBoundaries(td, Ld1, Ld2);
    #endregion
}
