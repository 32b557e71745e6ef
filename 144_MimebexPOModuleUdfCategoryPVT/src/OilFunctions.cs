using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.PVT.Correlations;
using Mimebex.Excel.Functions.Core;

namespace Mimebex.PO.Module.Udf.Category.PVT;

/// <summary>
/// Black-oil correlations for saturated oil. Temperatures are read in degF and gas-oil ratios in
/// SCF/STB; an argument outside the correlation's range throws from the engine, so the cell shows
/// an error rather than an extrapolated value.
/// </summary>
public static class OilFunctions
{
    /// <summary>
    /// Standing (1947): Pb = 18.2·[(Rs/SGg)^0.83·10^(0.00091·T − 0.0125·API) − 1.4]. The inverse
    /// of PO.PVT.Rs.ByStanding, so the two round-trip at one temperature.
    /// </summary>
    [ExcelUDF(UnicodeName = "PO.PVT.Pb.ByStanding", Description = "Calculates bubble point pressure by Standing (1947), [psi].")]
    public static double PbStanding(
        [ExcelUDFParameter(UnicodeName = "SG_gas", Description = "Gas specific gravity (air=1), [dimensionless].")] double SGgas,
        [ExcelUDFParameter(UnicodeName = "API", Description = "Oil gravity, [dAPI].")] double API,
        [ExcelUDFParameter(UnicodeName = "Rs", Description = "Solution gas-oil ratio, [SCF/STB].")] double Rs,
        [ExcelUDFParameter(UnicodeName = "T", Description = "Temperature, [degF].")] double T)
        => BubblePointPressure.ByStanding(
            GasSpecificGravity.From(SGgas),
            ApiGravity.From(API),
            SolutionRelation.FromScfPerStb(Rs),
            Temperature.FromDegF(T)).Psi;

    /// <summary>
    /// The 1947 form (18.2 and +1.4), matching PO.PVT.Pb.ByStanding. Valid only at or below the
    /// bubble point; above it the real Rs stays at its bubble-point value.
    /// </summary>
    [ExcelUDF(UnicodeName = "PO.PVT.Rs.ByStanding", Description = "Calculates solution gas-oil ratio by Standing (1947), P <= Pb, [SCF/STB].")]
    public static double RsStanding(
        [ExcelUDFParameter(UnicodeName = "SG_gas", Description = "Gas specific gravity (air=1), [dimensionless].")] double SGgas,
        [ExcelUDFParameter(UnicodeName = "API", Description = "Oil gravity, [dAPI].")] double API,
        [ExcelUDFParameter(UnicodeName = "P", Description = "Pressure, at or below the bubble point, [psi].")] double P,
        [ExcelUDFParameter(UnicodeName = "T_degF", Description = "Temperature, [degF].")] double T)
        => SolutionGasOilRelation.ByStanding1947(
            GasSpecificGravity.From(SGgas),
            ApiGravity.From(API),
            Pressure.FromPsi(P),
            Temperature.FromDegF(T)).ScfPerStb;

    /// <summary>
    /// Standing (1947): Bo = 0.972 + 0.000147·F^1.175 with F = Rs·(SGg/SGo)^0.5 + 1.25·T, the same
    /// paper as the Pb and Rs functions here (the engine's Standing option set pairs them too).
    /// </summary>
    [ExcelUDF(UnicodeName = "PO.PVT.Bo.Sat.ByStanding", Description = "Calculates saturated oil formation volume factor by Standing (1947), P <= Pb, [bbl/STB].")]
    public static double BoSatStanding(
        [ExcelUDFParameter(UnicodeName = "SG_gas", Description = "Gas specific gravity (air=1), [dimensionless].")] double SGgas,
        [ExcelUDFParameter(UnicodeName = "API", Description = "Oil gravity, [dAPI].")] double API,
        [ExcelUDFParameter(UnicodeName = "Rs", Description = "Solution gas-oil ratio, at the bubble point, [SCF/STB].")] double Rs,
        [ExcelUDFParameter(UnicodeName = "T_degF", Description = "Temperature, [degF].")] double T)
        => OilVolumeFactor.SaturatedByStanding1947(
            GasSpecificGravity.From(SGgas),
            ApiGravity.From(API),
            SolutionRelation.FromScfPerStb(Rs),
            Temperature.FromDegF(T)).BblPerStb;

    [ExcelUDF(UnicodeName = "PO.PVT.Uo.Dead.ByBeal", Description = "Calculates dead oil viscosity by Beal (1946), [cP].")]
    public static double UoDeadBeal(
        [ExcelUDFParameter(UnicodeName = "API", Description = "Oil gravity, [dAPI].")] double API,
        [ExcelUDFParameter(UnicodeName = "T_degF", Description = "Temperature, [degF].")] double T)
        => OilViscosity.DeadByBeal1946(ApiGravity.From(API), Temperature.FromDegF(T)).CP;

    /// <summary>
    /// Rs comes first and the dead-oil viscosity second, as in the engine; usually the second
    /// argument is a PO.PVT.Uo.Dead.ByBeal cell.
    /// </summary>
    [ExcelUDF(UnicodeName = "PO.PVT.Uo.Sat.ByBeggsRobinson", Description = "Calculates live (saturated) oil viscosity by Beggs and Robinson (1975), P <= Pb, [cP].")]
    public static double UoSatBeggsRobinson(
        [ExcelUDFParameter(UnicodeName = "Rs", Description = "Solution gas-oil ratio, [SCF/STB].")] double Rs,
        [ExcelUDFParameter(UnicodeName = "Uo_dead", Description = "Dead oil viscosity, [cP].")] double UoDead)
        => OilViscosity.SaturatedByBeggsRobinson1975(SolutionRelation.FromScfPerStb(Rs), Viscosity.FromCP(UoDead)).CP;
}
