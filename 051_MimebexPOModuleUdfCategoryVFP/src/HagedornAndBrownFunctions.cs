/*
 * Exposes the Hagedorn and Brown multiphase flow model as three spreadsheet functions: a pressure
 * gradient at one point, and the inlet or outlet pressure across a pipe of given length. Unlike
 * the Gray functions, none of these takes a pipe angle; each call builds its Pipe at a fixed 90
 * degrees. Each function converts its double arguments into unit-typed measures, builds a Pipe and
 * a fluid provider, passes both to a new HagedornAndBrownPipeFlowModel and unwraps the result. No
 * state is kept; every call builds its own objects.
 */
using Mimebex.Excel.Functions.Core;
using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.VFP.Models;
using Mimebex.Engineering.VFP.Providers;
using Mimebex.Engineering.VFP.MultiPhase;

namespace Mimebex.PO.Module.Udf.Category.VFP;

/// <summary>
/// Has no fields, so repeated or parallel calls share nothing through this class.
/// </summary>
public static class HagedornAndBrownFunctions
{
	/// <summary>
	/// Takes in-situ properties at the single pressure P and has no pipe_angle parameter, so every
	/// result is for vertical upward flow.
	/// </summary>
	[ExcelUDF
	(
		UnicodeName = "PO.VFP.HagedornBrown.dPdL",
		Description = @"Calculates pressure gradient for multiphase pipe flow using Hagedorn and Brown (1965) correlation"
			+ @" with Griffith modification, [psi/ft]. Developed for vertical, upward flow and recommended only for near-vertical wellbores."
	)]
	public static double HagedornBrownGrad
	(
		[ExcelUDFParameter(UnicodeName = "Ql", Description = @"Liquid rate, [bbl/d].")] double Ql,
		[ExcelUDFParameter(UnicodeName = "Qg", Description = @"Gas rate, [mmscf/d].")] double Qg,
		[ExcelUDFParameter(UnicodeName = "P", Description = @"Pressure, [psi].")] double P,
		[ExcelUDFParameter(UnicodeName = "Rho_l", Description = @"Liquid density at in-situ conditions, [lb/ft3].")] double Rho_l,
		[ExcelUDFParameter(UnicodeName = "Ul", Description = @"Liquid viscosity at in-situ conditions, [cP].")] double Ul,
		[ExcelUDFParameter(UnicodeName = "Bl", Description = @"Liquid formation volume factor, [bbl/STB].")] double Bl,
		[ExcelUDFParameter(UnicodeName = "Rho_g", Description = @"Gas density at in-situ conditions, [lb/ft3].")] double Rho_g,
		[ExcelUDFParameter(UnicodeName = "Ug", Description = @"Gas viscosity at in-situ conditions, [cP].")] double Ug,
		[ExcelUDFParameter(UnicodeName = "Bg", Description = @"Gas formation volume factor, [rcf/scf].")] double Bg,
		[ExcelUDFParameter(UnicodeName = "IFT_gl", Description = @"Liquid-gas interfacial (surface) tension, [dyne/cm].")] double IFTgl,
		[ExcelUDFParameter(UnicodeName = "Rs", Description = @"Solution gas-oil ratio, [SCF/STB].")] double Rs,
		[ExcelUDFParameter(UnicodeName = "pipe_ID", Description = @"Pipe inner diameter, [in].")] double pipeID,
		[ExcelUDFParameter(UnicodeName = "pipe_roughness", Description = @"Pipe relative roughness, [dimensionless].")] double pipeRoughness
	)
	{
		// Length is fixed at 100 ft because the gradient call takes no length, and the angle is
		// fixed at 90 degrees. A deviated well therefore gets the vertical answer here, with no
		// warning.
		var pipe = new Pipe(Length.FromFeet(100), Angle.FromDegrees(90), Roughness.From(pipeRoughness), Length.FromInches(pipeID));
		// The properties are used as supplied and should correspond to P; Bl maps to oilFVF and Rs
		// to solutionGOR, exactly as in the Gray gradient function.
		var fluids = new DirectFluidProvider
		(
			gasDensity: Density.FromLbPerFt3(Rho_g),
			gasViscosity: Viscosity.FromCP(Ug),
			liquidDensity: Density.FromLbPerFt3(Rho_l),
			liquidViscosity: Viscosity.FromCP(Ul),
			surfaceTension: InterfacialTension.FromDynesPerCm(IFTgl),
			oilFVF: VolumeFactor.FromBblPerStb(Bl),
			gasFVF: VolumeFactor.FromRcfPerScf(Bg),
			solutionGOR: SolutionRelation.FromScfPerStb(Rs)
		);

		// Rates come first and pressure last, the reverse of InletPressure and OutletPressure
		// below; Ql is read in bbl/d, Qg in mmscf/d, and the result is returned in psi/ft.
		return new HagedornAndBrownPipeFlowModel(pipe, fluids)
			.PressureGradient(FlowRate.FromBblPerD(Ql), FlowRate.FromMmscfPerD(Qg), Pressure.FromPsi(P))
			.PsiPerFt;
	}
	
	/// <summary>
	/// Solves from a known outlet pressure back to the inlet over pipeLength; HagedornBrownPout
	/// below does the reverse.
	/// </summary>
	[ExcelUDF
	(
		UnicodeName = "PO.VFP.HagedornBrown.Pin",
		Description = @"Calculates inlet pipe pressure using Hagedorn and Brown (1965), [psi]."
		  + @" For vertical/near-vertical wells. Gas properties (ρg, μg, Bg) use DAK (Z-factor) and LGE (viscosity)."
	)]
	public static double HagedornBrownPin
	(
		[ExcelUDFParameter(UnicodeName = "Ql", Description = @"Liquid rate, [bbl/d].")] double Ql,
		[ExcelUDFParameter(UnicodeName = "Qg", Description = @"Gas rate, [mmscf/d].")] double Qg,
		[ExcelUDFParameter(UnicodeName = "P_out", Description = @"Outlet pipe pressure, [psi].")] double P_out,
		[ExcelUDFParameter(UnicodeName = "T_degF", Description = @"Temperature at middle point of the pipe, [degF].")] double T,
		[ExcelUDFParameter(UnicodeName = "Rho_l", Description = @"Liquid density, [lb/ft3].")] double Rho_l,
		[ExcelUDFParameter(UnicodeName = "Ul", Description = @"Liquid viscosity, [cP].")] double Ul,
		[ExcelUDFParameter(UnicodeName = "SG_gas", Description = @"Gas specific gravity, [dimensionless].")] double SGgas,
		[ExcelUDFParameter(UnicodeName = "IFT_gl", Description = @"Liquid-gas interfacial (surface) tension, [dyne/cm].")] double IFTgl,
		[ExcelUDFParameter(UnicodeName = "pipe_ID", Description = @"Pipe inner diameter, [in].")] double pipeID,
		[ExcelUDFParameter(UnicodeName = "pipe_length", Description = @"Pipe length, [ft].")] double pipeLength,
		[ExcelUDFParameter(UnicodeName = "pipe_roughness", Description = @"Pipe relative roughness, [dimensionless].")] double pipeRoughness
	)
	{
		// Uses the caller's length but the same fixed 90 degree angle, so pipeLength is taken as
		// vertical length along the pipe.
		var pipe = new Pipe(Length.FromFeet(pipeLength), Angle.FromDegrees(90), Roughness.From(pipeRoughness), Length.FromInches(pipeID));
		// Gas enters only as specific gravity plus one temperature; liquid density and viscosity
		// are single values, and no Rs or formation volume factors are taken.
		var fluids = new TraverseFluidProvider
		(
			gasSG: GasSpecificGravity.From(SGgas),
			liquidDensity: Density.FromLbPerFt3(Rho_l),
			liquidViscosity: Viscosity.FromCP(Ul),
			surfaceTension: InterfacialTension.FromDynesPerCm(IFTgl),
			temperature: Temperature.FromDegF(T)
		);

		// The known pressure P_out goes first, then Ql and Qg; the result is read back in psi.
		return new HagedornAndBrownPipeFlowModel(pipe, fluids)
			.InletPressure(Pressure.FromPsi(P_out), FlowRate.FromBblPerD(Ql), FlowRate.FromMmscfPerD(Qg))
			.Psi;
	}

	/// <summary>
	/// Same inputs as HagedornBrownPin, but P_in is the known end and the outlet pressure is
	/// returned.
	/// </summary>
	[ExcelUDF
	(
		UnicodeName = "PO.VFP.HagedornBrown.Pout",
		Description = @"Calculates outlet pipe pressure using Hagedorn and Brown (1965), [psi]."
		  + @" For vertical/near-vertical wells. Gas properties (ρg, μg, Bg) use DAK (Z-factor) and LGE (viscosity)."
	)]
	public static double HagedornBrownPout
	(
		[ExcelUDFParameter(UnicodeName = "Ql", Description = @"Liquid rate, [bbl/d].")] double Ql,
		[ExcelUDFParameter(UnicodeName = "Qg", Description = @"Gas rate, [mmscf/d].")] double Qg,
		[ExcelUDFParameter(UnicodeName = "P_in", Description = @"Inlet pipe pressure, [psi].")] double P_in,
		[ExcelUDFParameter(UnicodeName = "T_degF", Description = @"Temperature at middle point of the pipe, [degF].")] double T,
		[ExcelUDFParameter(UnicodeName = "Rho_l", Description = @"Liquid density, [lb/ft3].")] double Rho_l,
		[ExcelUDFParameter(UnicodeName = "Ul", Description = @"Liquid viscosity, [cP].")] double Ul,
		[ExcelUDFParameter(UnicodeName = "SG_gas", Description = @"Gas specific gravity, [dimensionless].")] double SGgas,
		[ExcelUDFParameter(UnicodeName = "IFT_gl", Description = @"Liquid-gas interfacial (surface) tension, [dyne/cm].")] double IFTgl,
		[ExcelUDFParameter(UnicodeName = "pipe_ID", Description = @"Pipe inner diameter, [in].")] double pipeID,
		[ExcelUDFParameter(UnicodeName = "pipe_length", Description = @"Pipe length, [ft].")] double pipeLength,
		[ExcelUDFParameter(UnicodeName = "pipe_roughness", Description = @"Pipe relative roughness, [dimensionless].")] double pipeRoughness
	)
	{
		// Same fixed 90 degree angle as the other two functions here; changing it in one place
		// alone would make Pin and Pout disagree.
		var pipe = new Pipe(Length.FromFeet(pipeLength), Angle.FromDegrees(90), Roughness.From(pipeRoughness), Length.FromInches(pipeID));
		var fluids = new TraverseFluidProvider
		(
			gasSG: GasSpecificGravity.From(SGgas),
			liquidDensity: Density.FromLbPerFt3(Rho_l),
			liquidViscosity: Viscosity.FromCP(Ul),
			surfaceTension: InterfacialTension.FromDynesPerCm(IFTgl),
			temperature: Temperature.FromDegF(T)
		);

		// Known pressure first, then the liquid and gas rates, matching InletPressure; the result
		// is returned in psi.
		return new HagedornAndBrownPipeFlowModel(pipe, fluids)
			.OutletPressure(Pressure.FromPsi(P_in), FlowRate.FromBblPerD(Ql), FlowRate.FromMmscfPerD(Qg))
			.Psi;
	}	
}
