using System.Linq;
using Mimebex.Excel.Functions.Core;
using Mimebex.Engineering.DCA.FPP;

namespace Mimebex.PO.Module.Udf.Category.FPP.Profiles;

/// <summary>
/// Every function builds a fresh model on each call, so results depend only on the arguments and
/// nothing is cached between recalculations.
/// </summary>
public static class FieldProfileFunctions
{
    /// <summary>
    /// Formulas refer to this worksheet name, so renaming it breaks existing workbooks. FieldProd
    /// takes the same six arguments in the same order; keep the two lists aligned.
    /// </summary>
    [ExcelUDF(
        UnicodeName = "PO.FPP.Field.Rate",
        Description =
            "Calculates field production rate at time t using buildup-plateau-decline model. " +
            "Linear ramp during buildup, constant rate during plateau, Arps decline after. " +
            "Supports exponential (b=0), hyperbolic (0<b<1), and harmonic (b=1) decline.")]
    public static double FieldRate(
        [ExcelUDFParameter(UnicodeName = "t_buildup", Description = "Time from first production to plateau, {T}.")] double t_buildup,
        [ExcelUDFParameter(UnicodeName = "t_plateau", Description = "Duration of plateau period, {T}.")] double t_plateau,
        [ExcelUDFParameter(UnicodeName = "Q_plateau", Description = "Plateau production rate, {L3/T}.")] double Q_plateau,
        [ExcelUDFParameter(UnicodeName = "Di", Description = "Initial decline rate after plateau, {1/T}.")] double Di,
        [ExcelUDFParameter(UnicodeName = "b", Description = "Arps b-factor: 0=exponential, 0-1=hyperbolic, 1=harmonic.")] double b,
        [ExcelUDFParameter(UnicodeName = "t", Description = "Query time, {T}.")] double t)
    {
        var profile = new BasicProfile(t_buildup, t_plateau, Q_plateau, Di, b);
        return profile.Rate(t);
    }

    [ExcelUDF(
        UnicodeName = "PO.FPP.Field.Prod",
        Description =
            "Calculates cumulative field production at time t using buildup-plateau-decline model. " +
            "Integrates rate over buildup, plateau, and decline phases. " +
            "Supports exponential (b=0), hyperbolic (0<b<1), and harmonic (b=1) decline.")]
    public static double FieldProd(
        [ExcelUDFParameter(UnicodeName = "t_buildup", Description = "Time from first production to plateau, {T}.")] double t_buildup,
        [ExcelUDFParameter(UnicodeName = "t_plateau", Description = "Duration of plateau period, {T}.")] double t_plateau,
        [ExcelUDFParameter(UnicodeName = "Q_plateau", Description = "Plateau production rate, {L3/T}.")] double Q_plateau,
        [ExcelUDFParameter(UnicodeName = "Di", Description = "Initial decline rate after plateau, {1/T}.")] double Di,
        [ExcelUDFParameter(UnicodeName = "b", Description = "Arps b-factor: 0=exponential, 0-1=hyperbolic, 1=harmonic.")] double b,
        [ExcelUDFParameter(UnicodeName = "t", Description = "Query time, {T}.")] double t)
    {
        var profile = new BasicProfile(t_buildup, t_plateau, Q_plateau, Di, b);
        return profile.Cumulative(t);
    }

    /// <summary>
    /// The three arrays are passed on unchecked here, so any length or ordering rule linking
    /// timeSeries, profile and schedule is left to DrillingScheduleProfile.
    /// </summary>
    [ExcelUDF(
        UnicodeName = "PO.FPP.Sched.Rate",
        Description =
            "Calculates aggregated field rate from drilling schedule. " +
            "Uses convolution of well profile with drilling schedule.")]
    public static double SchedRate(
        [ExcelUDFParameter(UnicodeName = "timeSeries", Description = "Time series array, {T}.")] double[] timeSeries,
        [ExcelUDFParameter(UnicodeName = "profile", Description = "Typical well production profile array, {L3/T}.")] double[] profile,
        [ExcelUDFParameter(UnicodeName = "schedule", Description = "Well count at each drilling time.")] double[] schedule,
        [ExcelUDFParameter(UnicodeName = "t", Description = "Query time from time series, {T}.")] double t)
    {
        // ToList copies each array, so the model never shares the caller's arrays. A null array
        // throws ArgumentNullException here, before any model is built.
        var model = new DrillingScheduleProfile(timeSeries.ToList(), profile.ToList(), schedule.ToList());
        return model.Rate(t);
    }

    [ExcelUDF(
        UnicodeName = "PO.FPP.Sched.Prod",
        Description =
            "Calculates cumulative field production from drilling schedule. " +
            "Uses trapezoidal integration of aggregated rate profile.")]
    public static double SchedProd(
        [ExcelUDFParameter(UnicodeName = "timeSeries", Description = "Time series array, {T}.")] double[] timeSeries,
        [ExcelUDFParameter(UnicodeName = "profile", Description = "Typical well production profile array, {L3/T}.")] double[] profile,
        [ExcelUDFParameter(UnicodeName = "schedule", Description = "Well count at each drilling time.")] double[] schedule,
        [ExcelUDFParameter(UnicodeName = "t", Description = "Query time, {T}.")] double t)
    {
        // This is the same construction as SchedRate, so for the same ranges both functions work
        // on identical inputs and differ only in which quantity they return.
        var model = new DrillingScheduleProfile(timeSeries.ToList(), profile.ToList(), schedule.ToList());
        return model.Cumulative(t);
    }
}
