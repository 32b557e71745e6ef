/*
 * Exposes the Gray multiphase flow model as three spreadsheet functions: a pressure gradient at
 * one point, and the inlet or outlet pressure across a pipe of given length. Each function
 * converts its plain double arguments into unit-typed measures, builds a Pipe and a fluid
 * provider, hands both to a new GrayPipeFlowModel and turns the result back into a double in psi
 * or psi/ft. The gradient function takes in-situ fluid properties as given, while the two pressure
 * functions describe the gas only by specific gravity and one temperature. Nothing is kept between
 * calls; every call builds its own pipe, provider and model.
 */
using Mimebex.Excel.Functions.Core;
using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.VFP.Models;
using Mimebex.Engineering.VFP.Providers;
using Mimebex.Engineering.VFP.MultiPhase;

namespace Mimebex.PO.Module.Udf.Category.VFP;

/// <summary>
/// Has no fields, so calls from different cells share no state through this class.
/// </summary>
public static class GrayFunctions
{
	/// <summary>
	/// Evaluates the gradient at the single pressure P, so it takes no pipe length; the pipe angle
	/// is passed through unchanged, e.g. 90 for a vertical producer or -90 for a vertical injector.
	/// </summary>
	[ExcelUDF
	(
		UnicodeName = "PO.VFP.Gray.dPdL",
		Description = @"Calculates pressure gradient for multiphase pipe flow using Gray (1974) correlation, [psi/ft]."
	  + @" Commonly used for gas wells that are also producing liquid."
	)]
	public static double GrayGrad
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
		[ExcelUDFParameter(UnicodeName = "pipe_roughness", Description = @"Pipe relative roughness, [dimensionless].")] double pipeRoughness,
		[ExcelUDFParameter(UnicodeName = "pipe_angle", Description = @"Pipe angle from horizontal — 0 is horizontal, 90 a vertical producer, -90 a vertical injector, [dega].")] double pipeAngle
	)
	{
		// Length is fixed at 100 ft because the gradient call takes no length. pipeRoughness goes
		// in as relative roughness, not divided by pipeID, and pipeID is read in inches.
		var pipe = new Pipe(Length.FromFeet(100), Angle.FromDegrees(pipeAngle), Roughness.From(pipeRoughness), Length.FromInches(pipeID));
		// All eight properties are used as supplied, so they should match the pressure P passed to
		// the model below; Bl maps to oilFVF and Rs to solutionGOR.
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

		// Mind the argument order: rates first and pressure last, whereas InletPressure and
		// OutletPressure take the pressure first. Ql is read as bbl/d, Qg as mmscf/d, and the
		// answer is unwrapped in psi/ft.
		return new GrayPipeFlowModel(pipe, fluids).PressureGradient(FlowRate.FromBblPerD(Ql), FlowRate.FromMmscfPerD(Qg), Pressure.FromPsi(P)).PsiPerFt;
	}
	
	/// <summary>
	/// Starts from a known outlet pressure and returns the inlet pressure over pipeLength; GrayPout
	/// below is its mirror.
	/// </summary>
	[ExcelUDF
	(
		UnicodeName = "PO.VFP.Gray.Pin",
		Description = @"Calculates inlet pipe pressure using Gray (1974), [psi]."
		  + @" For gas wells producing liquid. Gas properties (ρg, μg, Bg) use DAK (Z-factor) and LGE (viscosity)."
	)]
	public static double GrayPin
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
		[ExcelUDFParameter(UnicodeName = "pipe_roughness", Description = @"Pipe relative roughness, [dimensionless].")] double pipeRoughness,
		[ExcelUDFParameter(UnicodeName = "pipe_angle", Description = @"Pipe angle from horizontal — 0 is horizontal, 90 a vertical producer, -90 a vertical injector, [dega].")] double pipeAngle
	)
	{
		// Unlike GrayGrad, the pipe uses the caller's pipeLength, because this result spans the
		// whole pipe rather than one point.
		var pipe = new Pipe(Length.FromFeet(pipeLength), Angle.FromDegrees(pipeAngle), Roughness.From(pipeRoughness), Length.FromInches(pipeID));
		// The gas is described only by specific gravity and one temperature, with no Rs, Bl, Bg,
		// gas density or gas viscosity input. Liquid density and viscosity are passed as single
		// values, not per position along the pipe.
		var fluids = new TraverseFluidProvider
		(
			gasSG: GasSpecificGravity.From(SGgas),
			liquidDensity: Density.FromLbPerFt3(Rho_l),
			liquidViscosity: Viscosity.FromCP(Ul),
			surfaceTension: InterfacialTension.FromDynesPerCm(IFTgl),
			temperature: Temperature.FromDegF(T)
		);

		// The known pressure P_out comes first here, then the liquid and gas rates; the result is
		// read back in psi.
		return new GrayPipeFlowModel(pipe, fluids)
			.InletPressure(Pressure.FromPsi(P_out), FlowRate.FromBblPerD(Ql), FlowRate.FromMmscfPerD(Qg))
			.Psi;
	}

	/// <summary>
	/// Takes the same inputs as GrayPin, but P_in is the known end and the model returns the outlet
	/// pressure.
	/// </summary>
	[ExcelUDF
	(
		UnicodeName = "PO.VFP.Gray.Pout",
		Description = @"Calculates outlet pipe pressure using Gray (1974), [psi]."
		  + @" For gas wells producing liquid. Gas properties (ρg, μg, Bg) use DAK (Z-factor) and LGE (viscosity)."
	)]
	public static double GrayPout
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
		[ExcelUDFParameter(UnicodeName = "pipe_roughness", Description = @"Pipe relative roughness, [dimensionless].")] double pipeRoughness,
		[ExcelUDFParameter(UnicodeName = "pipe_angle", Description = @"Pipe angle from horizontal — 0 is horizontal, 90 a vertical producer, -90 a vertical injector, [dega].")] double pipeAngle
	)
	{
		var pipe = new Pipe(Length.FromFeet(pipeLength), Angle.FromDegrees(pipeAngle), Roughness.From(pipeRoughness), Length.FromInches(pipeID));
		// Built exactly as in GrayPin; keep the two in step when editing so Pin and Pout describe
		// the same fluid.
		var fluids = new TraverseFluidProvider
		(
			gasSG: GasSpecificGravity.From(SGgas),
			liquidDensity: Density.FromLbPerFt3(Rho_l),
			liquidViscosity: Viscosity.FromCP(Ul),
			surfaceTension: InterfacialTension.FromDynesPerCm(IFTgl),
			temperature: Temperature.FromDegF(T)
		);

		// OutletPressure takes the same argument order as InletPressure: known pressure first,
		// then Ql and Qg.
		return new GrayPipeFlowModel(pipe, fluids)
			.OutletPressure(Pressure.FromPsi(P_in), FlowRate.FromBblPerD(Ql), FlowRate.FromMmscfPerD(Qg))
			.Psi;
	}	
}
