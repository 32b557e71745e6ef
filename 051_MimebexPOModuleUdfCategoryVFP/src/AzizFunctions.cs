/*
 * Exposes the Aziz drift-flux multiphase model as Excel worksheet functions for vertical pipes. It
 * is built exactly like the Ansari functions, only with an AzizPipeFlowModel. One function returns
 * a point pressure gradient from gas and liquid properties the caller gives directly. Two
 * functions solve inlet or outlet pressure over a pipe length, using gas specific gravity and one
 * mid-pipe temperature. Every call builds its own pipe, fluid provider and model, and converts the
 * typed result to a double for the worksheet.
 */
using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.VFP.MultiPhase;
using Mimebex.Engineering.VFP.Models;
using Mimebex.Engineering.VFP.Providers;
using Mimebex.Excel.Functions.Core;

namespace Mimebex.PO.Module.Udf.Category.VFP
{
	public static partial class AzizFunctions
	{
		/// <summary>
		/// Gradient at one pressure P, using fluid properties the caller has already evaluated at
		/// in-situ conditions. Its inputs and result unit are the same as AnsariGrad, so the two
		/// can be compared cell for cell.
		/// </summary>
		[ExcelUDF(UnicodeName = "PO.VFP.Aziz.dPdL", Description = "Calculates pressure gradient using Aziz et al. (1972) drift-flux model, [psi/ft]. Vertical wells, basis for mechanistic models.")]
		public static double AzizGrad(
			[ExcelUDFParameter(UnicodeName = "Ql", Description = "Liquid rate, [bbl/d].")] double Ql,
			[ExcelUDFParameter(UnicodeName = "Qg", Description = "Gas rate, [mmscf/d].")] double Qg,
			[ExcelUDFParameter(UnicodeName = "P", Description = "Pressure, [psi].")] double P,
			[ExcelUDFParameter(UnicodeName = "Rho_l", Description = "Liquid density at in-situ conditions, [lb/ft3].")] double Rho_l,
			[ExcelUDFParameter(UnicodeName = "Ul", Description = "Liquid viscosity at in-situ conditions, [cP].")] double Ul,
			[ExcelUDFParameter(UnicodeName = "Bl", Description = "Liquid formation volume factor, [bbl/STB].")] double Bl,
			[ExcelUDFParameter(UnicodeName = "Rho_g", Description = "Gas density at in-situ conditions, [lb/ft3].")] double Rho_g,
			[ExcelUDFParameter(UnicodeName = "Ug", Description = "Gas viscosity at in-situ conditions, [cP].")] double Ug,
			[ExcelUDFParameter(UnicodeName = "Bg", Description = "Gas formation volume factor, [rcf/scf].")] double Bg,
			[ExcelUDFParameter(UnicodeName = "IFT_gl", Description = "Liquid-gas interfacial (surface) tension, [dyne/cm].")] double IFTgl,
			[ExcelUDFParameter(UnicodeName = "Rs", Description = "Solution gas-oil ratio, [SCF/STB].")] double Rs,
			[ExcelUDFParameter(UnicodeName = "pipe_ID", Description = "Pipe inner diameter, [in].")] double pipeID,
			[ExcelUDFParameter(UnicodeName = "pipe_roughness", Description = "Pipe relative roughness, [dimensionless].")] double pipeRoughness)
		{
			// The gradient call has no length input, so a fixed 100 ft is used only to construct
			// the Pipe. The pipe is vertical at 90 degrees, with the diameter given in inches.
			Pipe pipe = new Pipe(
				Length.FromFeet(100.0),
				Angle.FromDegrees(90.0),
				Roughness.From(pipeRoughness),
				Length.FromInches(pipeID));

			// The argument order is gas density, gas viscosity, liquid density, liquid viscosity,
			// IFT, Bl, Bg, Rs, which does not match the order of the UDF parameters. Neighbouring
			// arguments share types, so a misordering would compile silently.
			DirectFluidProvider fluid = new DirectFluidProvider(
				Density.FromLbPerFt3(Rho_g),
				Viscosity.FromCP(Ug),
				Density.FromLbPerFt3(Rho_l),
				Viscosity.FromCP(Ul),
				InterfacialTension.FromDynesPerCm(IFTgl),
				VolumeFactor.FromBblPerStb(Bl),
				VolumeFactor.FromRcfPerScf(Bg),
				SolutionRelation.FromScfPerStb(Rs));

			// Only this concrete model class differs from the Ansari version. The calls below go
			// through the CompositeFlowModel base.
			CompositeFlowModel model = new AzizPipeFlowModel(pipe, fluid);

			// The rates come first and pressure last in this call. The result is returned in psi
			// per foot of pipe.
			return model.PressureGradient(
				FlowRate.FromBblPerD(Ql),
				FlowRate.FromMmscfPerD(Qg),
				Pressure.FromPsi(P)).PsiPerFt;
		}

		/// <summary>
		/// Finds the inlet pressure from a known outlet pressure across pipe_length. Liquid
		/// density, viscosity and IFT are each one value for the whole pipe.
		/// </summary>
		[ExcelUDF(UnicodeName = "PO.VFP.Aziz.Pin", Description = "Calculates inlet pipe pressure using Aziz et al. (1972), [psi]. Vertical wells. Gas properties (ρg, μg, Bg) use DAK (Z-factor) and LGE (viscosity).")]
		public static double AzizPin(
			[ExcelUDFParameter(UnicodeName = "Ql", Description = "Liquid rate, [bbl/d].")] double Ql,
			[ExcelUDFParameter(UnicodeName = "Qg", Description = "Gas rate, [mmscf/d].")] double Qg,
			[ExcelUDFParameter(UnicodeName = "P_out", Description = "Outlet pipe pressure, [psi].")] double P_out,
			[ExcelUDFParameter(UnicodeName = "T_degF", Description = "Temperature at middle point of the pipe, [degF].")] double T,
			[ExcelUDFParameter(UnicodeName = "Rho_l", Description = "Liquid density, [lb/ft3].")] double Rho_l,
			[ExcelUDFParameter(UnicodeName = "Ul", Description = "Liquid viscosity, [cP].")] double Ul,
			[ExcelUDFParameter(UnicodeName = "SG_gas", Description = "Gas specific gravity, [dimensionless].")] double SGgas,
			[ExcelUDFParameter(UnicodeName = "IFT_gl", Description = "Liquid-gas interfacial (surface) tension, [dyne/cm].")] double IFTgl,
			[ExcelUDFParameter(UnicodeName = "pipe_ID", Description = "Pipe inner diameter, [in].")] double pipeID,
			[ExcelUDFParameter(UnicodeName = "pipe_length", Description = "Pipe length, [ft].")] double pipeLength,
			[ExcelUDFParameter(UnicodeName = "pipe_roughness", Description = "Pipe relative roughness, [dimensionless].")] double pipeRoughness)
		{
			// The caller's pipe length in feet is used here, unlike the fixed 100 ft in the
			// gradient function. The pipe is vertical at 90 degrees.
			Pipe pipe = new Pipe(
				Length.FromFeet(pipeLength),
				Angle.FromDegrees(90.0),
				Roughness.From(pipeRoughness),
				Length.FromInches(pipeID));

			// Gas is described only by specific gravity, plus the single mid-pipe temperature in
			// degF. There are no direct gas density, viscosity or volume-factor inputs.
			TraverseFluidProvider fluid = new TraverseFluidProvider(
				GasSpecificGravity.From(SGgas),
				Density.FromLbPerFt3(Rho_l),
				Viscosity.FromCP(Ul),
				InterfacialTension.FromDynesPerCm(IFTgl),
				Temperature.FromDegF(T));

			// The model is created per call from this pipe and provider, with nothing cached
			// between worksheet recalculations.
			CompositeFlowModel model = new AzizPipeFlowModel(pipe, fluid);

			// Pressure comes first in this call, followed by liquid and gas rates. The known
			// outlet pressure goes in, and the inlet pressure in psi comes out.
			return model.InletPressure(
				Pressure.FromPsi(P_out),
				FlowRate.FromBblPerD(Ql),
				FlowRate.FromMmscfPerD(Qg)).Psi;
		}

		/// <summary>
		/// Inverse of AzizPin: the inlet pressure is known and the outlet pressure is returned. The
		/// pipe and fluid construction is the same as in AzizPin.
		/// </summary>
		[ExcelUDF(UnicodeName = "PO.VFP.Aziz.Pout", Description = "Calculates outlet pipe pressure using Aziz et al. (1972), [psi]. Vertical wells. Gas properties (ρg, μg, Bg) use DAK (Z-factor) and LGE (viscosity).")]
		public static double AzizPout(
			[ExcelUDFParameter(UnicodeName = "Ql", Description = "Liquid rate, [bbl/d].")] double Ql,
			[ExcelUDFParameter(UnicodeName = "Qg", Description = "Gas rate, [mmscf/d].")] double Qg,
			[ExcelUDFParameter(UnicodeName = "P_in", Description = "Inlet pipe pressure, [psi].")] double P_in,
			[ExcelUDFParameter(UnicodeName = "T_degF", Description = "Temperature at middle point of the pipe, [degF].")] double T,
			[ExcelUDFParameter(UnicodeName = "Rho_l", Description = "Liquid density, [lb/ft3].")] double Rho_l,
			[ExcelUDFParameter(UnicodeName = "Ul", Description = "Liquid viscosity, [cP].")] double Ul,
			[ExcelUDFParameter(UnicodeName = "SG_gas", Description = "Gas specific gravity, [dimensionless].")] double SGgas,
			[ExcelUDFParameter(UnicodeName = "IFT_gl", Description = "Liquid-gas interfacial (surface) tension, [dyne/cm].")] double IFTgl,
			[ExcelUDFParameter(UnicodeName = "pipe_ID", Description = "Pipe inner diameter, [in].")] double pipeID,
			[ExcelUDFParameter(UnicodeName = "pipe_length", Description = "Pipe length, [ft].")] double pipeLength,
			[ExcelUDFParameter(UnicodeName = "pipe_roughness", Description = "Pipe relative roughness, [dimensionless].")] double pipeRoughness)
		{
			// The pipe is built from the same inputs as in AzizPin. A length of zero leaves no
			// span between the inlet and outlet ends.
			Pipe pipe = new Pipe(
				Length.FromFeet(pipeLength),
				Angle.FromDegrees(90.0),
				Roughness.From(pipeRoughness),
				Length.FromInches(pipeID));

			// The same single temperature and liquid properties serve the whole traverse. They are
			// not given separately at each end.
			TraverseFluidProvider fluid = new TraverseFluidProvider(
				GasSpecificGravity.From(SGgas),
				Density.FromLbPerFt3(Rho_l),
				Viscosity.FromCP(Ul),
				InterfacialTension.FromDynesPerCm(IFTgl),
				Temperature.FromDegF(T));

			// Same model construction as AzizPin, so the two functions differ only in the method
			// called next.
			CompositeFlowModel model = new AzizPipeFlowModel(pipe, fluid);

			// P_in is the known boundary pressure, and the typed result is converted to psi for
			// Excel.
			return model.OutletPressure(
				Pressure.FromPsi(P_in),
				FlowRate.FromBblPerD(Ql),
				FlowRate.FromMmscfPerD(Qg)).Psi;
		}
	}
}
