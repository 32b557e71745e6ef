using Mimebex.Excel.Functions.Core;
using Mimebex.Engineering.DCA.Utilities;

namespace Mimebex.PO.Module.Udf.Category.DCA.Utilities;

/// <summary>
/// Excel UDFs that convert between decline rate bases (nominal, effective,
/// annual, monthly, daily). Exposed as PO.DCA.Convert.* functions.
/// </summary>
public static class ConversionFunctions
{
    /// <summary>
    /// Converts nominal (continuous) decline rate to effective (periodic) decline rate.
    /// </summary>
    [ExcelUDF(
        UnicodeName = "PO.DCA.Convert.NominalToEffective",
        Description = "Converts nominal (continuous) decline rate to effective (periodic) decline rate. De = 1 - exp(-Dn).")]
    public static double NominalToEffective(
        [ExcelUDFParameter(UnicodeName = "Dn", Description = "Nominal decline rate (1/time), must be >= 0.")] double nominalDecline)
    {
        return DeclineRateConversions.NominalToEffective(nominalDecline);
    }

    /// <summary>
    /// Converts effective (periodic) decline rate to nominal (continuous) decline rate.
    /// </summary>
    [ExcelUDF(
        UnicodeName = "PO.DCA.Convert.EffectiveToNominal",
        Description = "Converts effective (periodic) decline rate to nominal (continuous) decline rate. Dn = -ln(1 - De).")]
    public static double EffectiveToNominal(
        [ExcelUDFParameter(UnicodeName = "De", Description = "Effective decline rate (fraction), must be in [0, 1).")] double effectiveDecline)
    {
        return DeclineRateConversions.EffectiveToNominal(effectiveDecline);
    }

    /// <summary>
    /// Converts annual effective decline rate to monthly effective decline rate using compound conversion.
    /// </summary>
    [ExcelUDF(
        UnicodeName = "PO.DCA.Convert.AnnualToMonthly",
        Description = "Converts annual effective decline rate to monthly effective decline rate using compound conversion.")]
    public static double AnnualToMonthly(
        [ExcelUDFParameter(UnicodeName = "Da", Description = "Annual effective decline rate (fraction), must be in [0, 1).")] double annualDecline)
    {
        return DeclineRateConversions.AnnualToMonthly(annualDecline);
    }

    /// <summary>
    /// Converts monthly effective decline rate to annual effective decline rate using compound conversion.
    /// </summary>
    [ExcelUDF(
        UnicodeName = "PO.DCA.Convert.MonthlyToAnnual",
        Description = "Converts monthly effective decline rate to annual effective decline rate using compound conversion.")]
    public static double MonthlyToAnnual(
        [ExcelUDFParameter(UnicodeName = "Dm", Description = "Monthly effective decline rate (fraction), must be in [0, 1).")] double monthlyDecline)
    {
        return DeclineRateConversions.MonthlyToAnnual(monthlyDecline);
    }

    /// <summary>
    /// Converts daily effective decline rate to annual effective decline rate using compound conversion.
    /// </summary>
    [ExcelUDF(
        UnicodeName = "PO.DCA.Convert.DailyToAnnual",
        Description = "Converts daily effective decline rate to annual effective decline rate using compound conversion.")]
    public static double DailyToAnnual(
        [ExcelUDFParameter(UnicodeName = "Dd", Description = "Daily effective decline rate (fraction), must be in [0, 1).")] double dailyDecline)
    {
        return DeclineRateConversions.DailyToAnnual(dailyDecline);
    }
}
