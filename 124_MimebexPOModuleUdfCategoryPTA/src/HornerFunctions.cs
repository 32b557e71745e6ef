using System;
using System.Diagnostics.CodeAnalysis;
using Mimebex.Excel.Functions.Core;
using Mimebex.Engineering.PTA.Buildup;
namespace Mimebex.PO.Module.Udf.Category.PTA;
/// <summary>
/// Horner-analysis calculations for pressure buildup (and drawdown) tests.
/// </summary>
public static class HornerFunctions
{
    /// <summary>
    /// This text is shared by the slope argument of three functions, and it promises that only the
    /// magnitude of m matters. Each wrapper upholds that by passing Math.Abs(m), so Buildup always
    /// receives a non-negative slope, and a slope taken straight from LINEST needs no sign flip.
    /// Any new function that reuses this text must apply Math.Abs the same way. Example with the
    /// permeability formula in the description: q = 500 bbl/d, B = 1.2, Ul = 1 cP, m = −40 psi, h =
    /// 50 ft gives 162.6·500·1.2/(40·50) = 48.78 mD, the same as with m = +40. Example for p*: Pws
    /// = 2500 psi, m = −50, tp = 99 h, dt = 1 h gives a ratio of 100, log10 of 2, and p* = 2600
    /// psi. With m = 0 the permeability formula divides by zero. For a drawdown the skin function
    /// still takes the buildup argument order, with values placed as its description says.
    /// </summary>
    private const string SlopeDescription = "Semilog slope per log cycle, either sign (its magnitude is used, since a Horner plot's LINEST slope is negative), [psi].";

    /// <summary>
    /// Calculates the Horner time ratio (tp + dt)/dt, the dimensionless x-axis of a Horner plot.
    /// </summary>
    /// <param name="tp">Producing time before shut-in. [h].</param>
    /// <param name="dt">Shut-in time. [h].</param>
    /// <returns>Horner time ratio. [dimensionless].</returns>
    [ExcelUDF(UnicodeName = "PO.PTA.Horner.Ratio", Description = "Calculates the Horner time ratio (tp + dt)/dt, the x-axis of a Horner plot, [dimensionless].")]
    public static double HornerRatio(
        [ExcelUDFParameter(UnicodeName = "tp", Description = "Producing time before shut-in, [h].")] double tp,
        [ExcelUDFParameter(UnicodeName = "dt", Description = "Shut-in time, [h].")] double dt)
        => Buildup.HornerTimeRatio(tp, dt);

    /// <summary>
    /// Calculates permeability from the semilog slope of a pressure buildup or drawdown.
    /// </summary>
    /// <param name="m">Semilog slope per log cycle. [psi].</param>
    /// <param name="q">Flow rate before shut-in (the flowing rate for a drawdown). [bbl/d].</param>
    /// <param name="B">Formation volume factor. [bbl/STB].</param>
    /// <param name="mu">Viscosity. [cP].</param>
    /// <param name="h">Net formation thickness. [ft].</param>
    /// <returns>Permeability. [mD].</returns>
    [ExcelUDF(UnicodeName = "PO.PTA.Horner.k", Description = "Calculates permeability from the semilog slope of a buildup or drawdown, k = 162.6·q·B·Ul/(abs(m)·h), [mD].")]
    public static double HornerPermeability(
        [ExcelUDFParameter(UnicodeName = "m", Description = SlopeDescription)] double m,
        [ExcelUDFParameter(UnicodeName = "q", Description = "Flow rate before shut-in (the flowing rate for a drawdown), [bbl/d].")] double q,
        [ExcelUDFParameter(UnicodeName = "B", Description = "Formation volume factor, [bbl/STB].")] double B,
        [ExcelUDFParameter(UnicodeName = "Ul", Description = "Viscosity, [cP].")] double mu,
        [ExcelUDFParameter(UnicodeName = "h", Description = "Net formation thickness, [ft].")] double h)
        => Buildup.PermeabilityFromSlope(Math.Abs(m), q, B, mu, h);

    /// <summary>
    /// Calculates the skin factor from the semilog straight line and the line slope.
    /// </summary>
    /// <param name="p1hr">Pressure on the semilog straight line at dt = 1 h. [psi].</param>
    /// <param name="pwf">Flowing pressure at shut-in. [psi].</param>
    /// <param name="m">Semilog slope per log cycle. [psi].</param>
    /// <param name="k">Permeability. [mD].</param>
    /// <param name="phi">Porosity. [fraction].</param>
    /// <param name="mu">Viscosity. [cP].</param>
    /// <param name="ct">Total compressibility. [1/psi].</param>
    /// <param name="rw">Wellbore radius. [ft].</param>
    /// <returns>Skin factor. [dimensionless].</returns>
    [ExcelUDF(UnicodeName = "PO.PTA.Horner.S", Description = "Calculates the skin factor from the semilog straight line and abs(m); for a drawdown pass Pi as P1hr and the line's 1-hour pressure as Pwf, [dimensionless].")]
    public static double HornerSkin(
        [ExcelUDFParameter(UnicodeName = "P1hr", Description = "Pressure on the semilog straight line at dt = 1 h, [psi].")] double p1hr,
        [ExcelUDFParameter(UnicodeName = "Pwf", Description = "Flowing pressure at shut-in, [psi].")] double pwf,
        [ExcelUDFParameter(UnicodeName = "m", Description = SlopeDescription)] double m,
        [ExcelUDFParameter(UnicodeName = "K", Description = "Permeability, [mD].")] double k,
        [ExcelUDFParameter(UnicodeName = "porosity", Description = "Porosity, [fraction].")] double phi,
        [ExcelUDFParameter(UnicodeName = "Ul", Description = "Viscosity, [cP].")] double mu,
        [ExcelUDFParameter(UnicodeName = "Ct", Description = "Total compressibility, [1/psi].")] double ct,
        [ExcelUDFParameter(UnicodeName = "Rw", Description = "Wellbore radius, [ft].")] double rw)
        => Buildup.SkinFromHorner(p1hr, pwf, Math.Abs(m), k, phi, mu, ct, rw);

    /// <summary>
    /// Calculates the extrapolated pressure p* where the Horner straight line reaches a time ratio of 1.
    /// </summary>
    /// <param name="pws">Shut-in pressure on the semilog straight line (at dt of the last reading). [psi].</param>
    /// <param name="m">Semilog slope per log cycle. [psi].</param>
    /// <param name="tp">Producing time before shut-in. [h].</param>
    /// <param name="dt">Shut-in time of Pws. [h].</param>
    /// <returns>Extrapolated pressure p*. [psi].</returns>
    [ExcelUDF(UnicodeName = "PO.PTA.Horner.Pstar", Description = "Calculates the extrapolated pressure p* where the Horner straight line reaches a time ratio of 1, p* = Pws + abs(m)·log10((tp + dt)/dt), [psi].")]
    public static double HornerPstar(
        [ExcelUDFParameter(UnicodeName = "Pws", Description = "Shut-in pressure on the semilog straight line, [psi].")] double pws,
        [ExcelUDFParameter(UnicodeName = "m", Description = SlopeDescription)] double m,
        [ExcelUDFParameter(UnicodeName = "tp", Description = "Producing time before shut-in, [h].")] double tp,
        [ExcelUDFParameter(UnicodeName = "dt", Description = "Shut-in time of Pws, [h].")] double dt)
        => Buildup.ExtrapolatedPressure(pws, Math.Abs(m), tp, dt);
}
