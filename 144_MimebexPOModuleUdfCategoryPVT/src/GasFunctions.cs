using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.PVT.Correlations;
using Mimebex.Excel.Functions.Core;

namespace Mimebex.PO.Module.Udf.Category.PVT;

/// <summary>
/// Natural-gas correlations. Pseudo-critical temperature comes back in degR, so a sheet building
/// Tpr from a degF temperature must add 459.67 first.
/// </summary>
public static class GasFunctions
{
    [ExcelUDF(UnicodeName = "PO.PVT.Ppc.BySutton", Description = "Calculates gas pseudo-critical pressure by Sutton (1985), [psi].")]
    public static double PpcSutton(
        [ExcelUDFParameter(UnicodeName = "SG_gas", Description = "Gas specific gravity (air=1), [dimensionless].")] double SGgas)
        => GasPseudoCriticalPressure.BySutton(GasSpecificGravity.From(SGgas)).Psi;

    [ExcelUDF(UnicodeName = "PO.PVT.Tpc.BySutton", Description = "Calculates gas pseudo-critical temperature by Sutton (1985), [degR].")]
    public static double TpcSutton(
        [ExcelUDFParameter(UnicodeName = "SG_gas", Description = "Gas specific gravity (air=1), [dimensionless].")] double SGgas)
        => GasPseudoCriticalTemperature.BySutton(GasSpecificGravity.From(SGgas)).DegR;

    /// <summary>
    /// Takes reduced properties, not P and T, so any pseudo-critical correlation can feed it.
    /// </summary>
    [ExcelUDF(UnicodeName = "PO.PVT.Z.ByDAK", Description = "Calculates gas compressibility factor by Dranchuk and Abou-Kassem (1975), [dimensionless].")]
    public static double ZDak(
        [ExcelUDFParameter(UnicodeName = "Ppr", Description = "Pseudo-reduced pressure P/Ppc, [dimensionless].")] double Ppr,
        [ExcelUDFParameter(UnicodeName = "Tpr", Description = "Pseudo-reduced temperature T/Tpc, both absolute, [dimensionless].")] double Tpr)
        => GasZFactor.ByDranchukAbouKassem(GasReducedPressure.From(Ppr), GasReducedTemperature.From(Tpr)).Dmnl;

    /// <summary>
    /// Density comes from the real-gas law with M = 28.97·SG and the Z given, then feeds Lee,
    /// Gonzalez and Eakin. The temperature is absolute (degR), unlike the oil functions.
    /// </summary>
    [ExcelUDF(UnicodeName = "PO.PVT.Ug.ByLGE", Description = "Calculates gas viscosity by Lee, Gonzalez and Eakin (1966), [cP].")]
    public static double UgLge(
        [ExcelUDFParameter(UnicodeName = "Z", Description = "Gas compressibility factor, [dimensionless].")] double Z,
        [ExcelUDFParameter(UnicodeName = "SG_gas", Description = "Gas specific gravity (air=1), [dimensionless].")] double SGgas,
        [ExcelUDFParameter(UnicodeName = "P", Description = "Pressure, [psi].")] double P,
        [ExcelUDFParameter(UnicodeName = "T_degR", Description = "Temperature, [degR].")] double T)
        => GasViscosity.ByLGE3(
            GasCompressibilityFactor.From(Z),
            GasSpecificGravity.From(SGgas),
            Pressure.FromPsi(P),
            Temperature.FromDegR(T)).CP;
}
