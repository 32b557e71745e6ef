/*
 * Exposes erosion velocity checks as Excel worksheet functions, each passing its arguments
 * unchanged to one Erosion method. A sheet can chain them: MixtureDensity and CFactor supply the
 * density and C for Velocity, and MixtureVelocity supplies the actual speed. Ratio then compares
 * that speed with Velocity's limit, Risk turns the ratio into a label, and MinDiameter uses the
 * limit to size the pipe. Rates are at flowing conditions in ft3/s and velocities are in ft/s.
 */
using System.Reflection;
using Mimebex.Excel.Functions.Core;
using Mimebex.Engineering.FA;

namespace Mimebex.PO.Module.Udf.Category.FA;

/// <summary>
/// Erosion velocity calculations per API RP 14E and industry standards.
/// </summary>
public static class ErosionFunctions
{
    #region API 14E Functions

    /// <summary>
    /// Density is the mixture value in lb/ft3 as produced by MixtureDensity, and C is the
    /// dimensionless factor from CFactor. Both go to Erosion.ErosionalVelocityApi14E unconverted.
    /// </summary>
    [ExcelUDF(
        UnicodeName = FaFunctionNames.ErosionVe,
        Description = "Calculates erosional velocity limit using API RP 14E, [ft/s].")]
    public static double Velocity(
        [ExcelUDFParameter(UnicodeName = "Rho_m", Description = "Mixture density, [lb/ft3].")]
        double mixtureDensity,
        [ExcelUDFParameter(UnicodeName = "C", Description = "Empirical C factor, [dimensionless].")]
        double cFactor)
    {
        return Erosion.ErosionalVelocityApi14E(mixtureDensity, cFactor);
    }

    /// <summary>
    /// Gas void fraction is a fraction, not a percentage. All three values are passed on as typed,
    /// in liquid, gas, fraction order.
    /// </summary>
    [ExcelUDF(
        UnicodeName = FaFunctionNames.ErosionRhoMix,
        Description = "Calculates gas-liquid mixture density, [lb/ft3].")]
    public static double MixtureDensity(
        [ExcelUDFParameter(UnicodeName = "Rho_l", Description = "Liquid density, [lb/ft3].")]
        double liquidDensity,
        [ExcelUDFParameter(UnicodeName = "Rho_g", Description = "Gas density at flowing conditions, [lb/ft3].")]
        double gasDensity,
        [ExcelUDFParameter(UnicodeName = "lambda_g", Description = "Gas void fraction, [fraction].")]
        double gasVoidFraction)
    {
        return Erosion.MixtureDensity(liquidDensity, gasDensity, gasVoidFraction);
    }

    #endregion

    #region Velocity Calculations

    /// <summary>
    /// Takes the internal diameter in inches, while the rates are in ft3/s and the result is in
    /// ft/s. This wrapper converts nothing, so any inch-to-foot step happens inside
    /// Erosion.MixtureVelocity.
    /// </summary>
    [ExcelUDF(
        UnicodeName = FaFunctionNames.ErosionVmix,
        Description = "Calculates mixture velocity in pipe, [ft/s].")]
    public static double MixtureVelocity(
        [ExcelUDFParameter(UnicodeName = "Qg", Description = "Gas volumetric rate at flowing conditions, [ft3/s].")]
        double gasVolumetricRate,
        [ExcelUDFParameter(UnicodeName = "QL", Description = "Liquid volumetric rate at flowing conditions, [ft3/s].")]
        double liquidVolumetricRate,
        [ExcelUDFParameter(UnicodeName = "ID", Description = "Pipe internal diameter, [in].")]
        double pipeInternalDiameter)
    {
        return Erosion.MixtureVelocity(gasVolumetricRate, liquidVolumetricRate, pipeInternalDiameter);
    }

    /// <summary>
    /// Per the description, a result above 1.0 means the actual velocity exceeds the limit. V and
    /// Ve are passed in that order, so swapping them inverts the ratio.
    /// </summary>
    [ExcelUDF(
        UnicodeName = FaFunctionNames.ErosionRatio,
        Description = "Calculates erosion ratio (V/Ve). Values >1.0 indicate erosion risk, [dimensionless].")]
    public static double Ratio(
        [ExcelUDFParameter(UnicodeName = "V", Description = "Actual mixture velocity, [ft/s].")]
        double actualVelocity,
        [ExcelUDFParameter(UnicodeName = "Ve", Description = "Erosional velocity limit, [ft/s].")]
        double erosionalVelocity)
    {
        return Erosion.ErosionRatio(actualVelocity, erosionalVelocity);
    }

    #endregion

    #region Classification and Recommendations

    /// <summary>
    /// Expects the V/Ve ratio from Ratio, not a velocity, and returns a text label for the cell.
    /// </summary>
    [ExcelUDF(
        UnicodeName = FaFunctionNames.ErosionRisk,
        Description = "Returns erosion risk classification (Low/Medium/High/Critical).")]
    public static string Risk(
        [ExcelUDFParameter(UnicodeName = "ratio", Description = "Erosion ratio (V/Ve), [dimensionless].")]
        double erosionRatio)
    {
        return Erosion.RiskClassification(erosionRatio);
    }

    /// <summary>
    /// The three Excel booleans select C inside Erosion.RecommendedCFactor. The result is meant as
    /// the C input of Velocity.
    /// </summary>
    [ExcelUDF(
        UnicodeName = FaFunctionNames.ErosionCFactor,
        Description = "Returns recommended C factor based on service conditions, [dimensionless].")]
    public static double CFactor(
        [ExcelUDFParameter(UnicodeName = "solids", Description = "TRUE if solids (sand) are present.")]
        bool hasSolids,
        [ExcelUDFParameter(UnicodeName = "continuous", Description = "TRUE for continuous service, FALSE for intermittent.")]
        bool isContinuousService,
        [ExcelUDFParameter(UnicodeName = "corrosive", Description = "TRUE if corrosive (CO2, H2S) conditions exist.")]
        bool hasCorrosiveEnvironment)
    {
        return Erosion.RecommendedCFactor(hasSolids, isContinuousService, hasCorrosiveEnvironment);
    }

    #endregion

    #region Engineering Functions

    /// <summary>
    /// Uses the total of gas and liquid rates, with Ve as the velocity ceiling. The answer is in
    /// inches, so any conversion from ft3/s and ft/s happens in Erosion.MinimumPipeDiameter.
    /// </summary>
    [ExcelUDF(
        UnicodeName = FaFunctionNames.ErosionDmin,
        Description = "Calculates minimum pipe diameter to avoid erosion, [in].")]
    public static double MinDiameter(
        [ExcelUDFParameter(UnicodeName = "Q", Description = "Total volumetric rate (gas + liquid) at flowing conditions, [ft3/s].")]
        double totalVolumetricRate,
        [ExcelUDFParameter(UnicodeName = "Ve", Description = "Maximum allowable velocity (erosional velocity), [ft/s].")]
        double erosionalVelocity)
    {
        return Erosion.MinimumPipeDiameter(totalVolumetricRate, erosionalVelocity);
    }

    #endregion
}
