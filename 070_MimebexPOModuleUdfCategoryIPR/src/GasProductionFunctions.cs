/*
 * Exposes gas-well inflow calculations as worksheet functions. Each one passes its inputs straight
 * to the GasProduction class, with no validation, unit conversion or state of its own. Inputs
 * arrive in the field units named in the parameter descriptions, and results come back unchanged.
 * The Non-Darcy coefficient function produces the D value, in d/mscf, that the Non-Darcy rate
 * function takes as its last argument, so a sheet can chain the two. The time function estimates
 * how long flow takes to reach the pseudosteady state that both rate functions assume.
 */
using Mimebex.Excel.Functions.Core;
using Mimebex.Engineering.IPR;

namespace Mimebex.PO.Module.Udf.Category.IPR;

public static class GasProductionFunctions
{
    /// <summary>
    /// Darcy-only pseudosteady rate in mscf/d. Arguments reach GasProduction in the order they are
    /// declared. The parameters named Z and T_degR bind to zFactor and T, and the temperature must
    /// be in degrees Rankine, not Fahrenheit.
    /// </summary>
    [ExcelUDF(
            UnicodeName = "PO.IPR.GW.PSS.Rate",
            Description = "Calculates gas well flow rate for pseudosteady state condition using Darcy flow approximation, [mscf/d].")]
    public static double GasFlowRatePSS(
        [ExcelUDFParameter(UnicodeName = "K", Description = "Permeability, [mD].")] double K,
        [ExcelUDFParameter(UnicodeName = "h", Description = "Reservoir thickness, [ft].")] double h,
        [ExcelUDFParameter(UnicodeName = "P_average", Description = "Average reservoir pressure, [psi].")] double P_average,
        [ExcelUDFParameter(UnicodeName = "Pwf", Description = "Bottom-hole flowing pressure, [psi].")] double Pwf,
        [ExcelUDFParameter(UnicodeName = "Z", Description = "Gas compressibility factor (Z), [dimensionless].")] double zFactor,
        [ExcelUDFParameter(UnicodeName = "Ug", Description = "Gas viscosity, [cP].")] double Ug,
        [ExcelUDFParameter(UnicodeName = "Re", Description = "Drainage radius, [ft].")] double Re,
        [ExcelUDFParameter(UnicodeName = "Rw", Description = "Wellbore radius, [ft].")] double Rw,
        [ExcelUDFParameter(UnicodeName = "S", Description = "Skin factor, [dimensionless].")] double S,
        [ExcelUDFParameter(UnicodeName = "T_degR", Description = "Reservoir temperature, [degR].")] double T)
    {
        return GasProduction.PseudosteadyStateRateDarcyFlow(K, h, P_average, Pwf, zFactor, Ug, Re, Rw, S, T);
    }

    /// <summary>
    /// Takes the same ten inputs in the same order as GasFlowRatePSS, with D added last, so a sheet
    /// can switch between the two by adding one argument. D is in d/mscf, the inverse of the mscf/d
    /// rate, so D times the rate is dimensionless.
    /// </summary>
    [ExcelUDF(
            UnicodeName = "PO.IPR.GW.PSS.Rate.NonDarcy", 
            Description = "Calculates gas well stabilized flow rate for pseudosteady state condition with Non-Darcy flow equation, [mscf/d].")] 
    public static double GasFlowRatePSSNonDarcy(
        [ExcelUDFParameter(UnicodeName = "K", Description = "Permeability, [mD].")] double K,
        [ExcelUDFParameter(UnicodeName = "h", Description = "Reservoir thickness, [ft].")] double h, 
        [ExcelUDFParameter(UnicodeName = "P_average", Description = "Average reservoir pressure, [psi].")] double P_average,
        [ExcelUDFParameter(UnicodeName = "Pwf", Description = "Bottom-hole flowing pressure, [psi].")] double Pwf, 
        [ExcelUDFParameter(UnicodeName = "Z", Description = "Gas compressibility factor (Z), [dimensionless].")] double zFactor,
        [ExcelUDFParameter(UnicodeName = "Ug", Description = "Gas viscosity, [cP].")] double Ug,
        [ExcelUDFParameter(UnicodeName = "Re", Description = "Drainage radius, [ft].")] double Re,
        [ExcelUDFParameter(UnicodeName = "Rw", Description = "Wellbore radius, [ft].")] double Rw, 
        [ExcelUDFParameter(UnicodeName = "S", Description = "Skin factor, [dimensionless].")] double S, 
        [ExcelUDFParameter(UnicodeName = "T_degR", Description = "Reservoir temperature, [degR].")] double T,
        [ExcelUDFParameter(UnicodeName = "D", Description = "Non-Darcy coefficient, [d/mscf].")] double D
    )
    {
        return GasProduction.PseudosteadyStateRateNonDarcyFlow(K, h, P_average, Pwf, zFactor, Ug, Re, Rw, S, T, D);
    }

    /// <summary>
    /// Returns hours, computed only from drainage radius, rock and fluid properties, with no
    /// pressures or rates involved.
    /// </summary>
    [ExcelUDF(
            UnicodeName = "PO.IPR.GW.PSS.Time", 
            Description = "Calculates time to reach pseudosteady state (stabilized flow boundary) in gas well, [h].")] 
    public static double TimeToPSSGas(
        [ExcelUDFParameter(UnicodeName = "Re", Description = "Drainage radius, [ft].")] double Re, 
        [ExcelUDFParameter(UnicodeName = "K", Description = "Permeability, [mD].")] double K,
        [ExcelUDFParameter(UnicodeName = "porosity", Description = "Porosity, [fraction].")] double porosity,
        [ExcelUDFParameter(UnicodeName = "Ct", Description = "Total compressibility, [1/psi].")] double Ct, 
        [ExcelUDFParameter(UnicodeName = "Ug", Description = "Gas viscosity, [cP].")] double Ug)
    {
        // The declared order is Re, K, porosity, Ct, Ug, but this call passes porosity before K.
        // The two lists are matched by name, so reordering either one must keep that mapping, or K
        // and porosity are silently swapped because both are doubles.
        return GasProduction.TimeToPseudosteadyState(Re, porosity, K, Ct, Ug);
    }

    /// <summary>
    /// Uses near-wellbore permeability and the perforated thickness h_perf alongside full thickness
    /// h. Its result is the D argument of GasFlowRatePSSNonDarcy.
    /// </summary>
    [ExcelUDF(
            UnicodeName = "PO.IPR.GW.D", 
            Description = "Calculates Non-Darcy flow coefficient (D) for gas well turbulence effects, [d/mscf]. Used as input to GW.PSS.Rate.NonDarcy.")]
    public static double NonDarcyCoefficient(
        [ExcelUDFParameter(UnicodeName = "Rw", Description = "Wellbore radius, [ft].")] double Rw,
        [ExcelUDFParameter(UnicodeName = "h", Description = "Reservoir thickness, [ft].")] double h, 
        [ExcelUDFParameter(UnicodeName = "h_perf", Description = "Perforated reservoir thickness, [ft].")] double h_perf, 
        [ExcelUDFParameter(UnicodeName = "SG_gas", Description = "Gas specific gravity, [dimensionless].")] double SGgas, 
        [ExcelUDFParameter(UnicodeName = "Ug", Description = "Gas viscosity, [cP].")] double Ug, 
        [ExcelUDFParameter(UnicodeName = "K", Description = "Near wellbore permeability, [mD].")] double K
    )
    {
        return GasProduction.NonDarcyCoefficient(Rw, h, h_perf, SGgas, Ug, K);
    }
}
