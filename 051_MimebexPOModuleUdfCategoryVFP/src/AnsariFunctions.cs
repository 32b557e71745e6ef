/*
 * Exposes the Ansari multiphase flow model as Excel worksheet functions for vertical pipes. Each
 * function turns its plain double inputs into typed measures, builds a pipe and a fluid provider,
 * and passes both to an AnsariPipeFlowModel. It then unwraps the typed result back to a double in
 * psi/ft or psi. The gradient function takes gas properties directly at one pressure. The two
 * pressure functions take gas specific gravity and mid-pipe temperature instead, and solve across
 * the whole pipe length from one known end pressure.
 */
using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.VFP.MultiPhase;
using Mimebex.Engineering.VFP.Models;
using Mimebex.Engineering.VFP.Providers;
using Mimebex.Excel.Functions.Core;

namespace Mimebex.PO.Module.Udf.Category.VFP
{
	public static partial class AnsariFunctions
	{
		/// <summary>
		/// Point gradient at a single pressure, using fluid properties the caller has already
		/// evaluated at in-situ conditions. No pressure or temperature correction of those inputs
		/// happens in this method.
		/// </summary>
		[ExcelUDF(UnicodeName = "PO.VFP.Ansari.dPdL", Description = "Calculates pressure gradient using Ansari et al. (1994) mechanistic model, [psi/ft]. TUFFP industry standard for vertical upward flow.")]
		public static double AnsariGrad(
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
			// The gradient call takes no length, so a fixed 100 ft length is set just to build a
			// valid Pipe. The 90 degree angle makes the pipe vertical, and the diameter is read in
			// inches while the length is in feet.
			Pipe pipe = new Pipe(
				Length.FromFeet(100.0),
				Angle.FromDegrees(90.0),
				Roughness.From(pipeRoughness),
				Length.FromInches(pipeID));

			// The constructor order differs from the UDF parameter order: gas density and
			// viscosity first, then liquid density and viscosity, IFT, Bl, Bg, Rs. Keep this order
			// if parameters are added or moved, since adjacent arguments share types and a swap
			// would still compile.
			DirectFluidProvider fluid = new DirectFluidProvider(
				Density.FromLbPerFt3(Rho_g),
				Viscosity.FromCP(Ug),
				Density.FromLbPerFt3(Rho_l),
				Viscosity.FromCP(Ul),
				InterfacialTension.FromDynesPerCm(IFTgl),
				VolumeFactor.FromBblPerStb(Bl),
				VolumeFactor.FromRcfPerScf(Bg),
				SolutionRelation.FromScfPerStb(Rs));

			// Typing the variable as the CompositeFlowModel base keeps the calls below independent
			// of the concrete model. Only this constructor differs from the Aziz functions.
			CompositeFlowModel model = new AnsariPipeFlowModel(pipe, fluid);

			// The pressure argument comes after the two rates here, while InletPressure and
			// OutletPressure take pressure first. The returned gradient is converted with
			// PsiPerFt, so an Excel result of 0.35 means 0.35 psi lost or gained per foot.
			return model.PressureGradient(
				FlowRate.FromBblPerD(Ql),
				FlowRate.FromMmscfPerD(Qg),
				Pressure.FromPsi(P)).PsiPerFt;
		}

		/// <summary>
		/// Solves the inlet pressure from a known outlet pressure over the given pipe length.
		/// Liquid density, viscosity and IFT are single values used for the whole length.
		/// </summary>
		[ExcelUDF(UnicodeName = "PO.VFP.Ansari.Pin", Description = "Calculates inlet pipe pressure using Ansari et al. (1994), [psi]. Vertical wells. Gas properties (ρg, μg, Bg) use DAK (Z-factor) and LGE (viscosity).")]
		public static double AnsariPin(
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
			// Unlike the gradient function, the length here is the caller's pipe_length in feet.
			// Changing it changes the pressure difference between the two ends.
			Pipe pipe = new Pipe(
				Length.FromFeet(pipeLength),
				Angle.FromDegrees(90.0),
				Roughness.From(pipeRoughness),
				Length.FromInches(pipeID));

			// Only gas specific gravity and temperature are supplied for the gas phase, along with
			// the liquid properties and IFT. No gas density, viscosity, Bg, Bl or Rs is passed, so
			// those inputs of the gradient function have no counterpart here.
			TraverseFluidProvider fluid = new TraverseFluidProvider(
				GasSpecificGravity.From(SGgas),
				Density.FromLbPerFt3(Rho_l),
				Viscosity.FromCP(Ul),
				InterfacialTension.FromDynesPerCm(IFTgl),
				Temperature.FromDegF(T));

			// Same model construction as the gradient function, with the traverse provider in
			// place of the direct one.
			CompositeFlowModel model = new AnsariPipeFlowModel(pipe, fluid);

			// Argument order is pressure, then liquid rate, then gas rate. The outlet pressure
			// P_out is the known boundary value, and the result is the inlet pressure in psi.
			return model.InletPressure(
				Pressure.FromPsi(P_out),
				FlowRate.FromBblPerD(Ql),
				FlowRate.FromMmscfPerD(Qg)).Psi;
		}

		/// <summary>
		/// Mirror of AnsariPin: the inlet pressure is known and the outlet pressure is returned. It
		/// uses the same pipe and fluid setup, so the two functions differ only in the model method
		/// called.
		/// </summary>
		[ExcelUDF(UnicodeName = "PO.VFP.Ansari.Pout", Description = "Calculates outlet pipe pressure using Ansari et al. (1994), [psi]. Vertical wells. Gas properties (ρg, μg, Bg) use DAK (Z-factor) and LGE (viscosity).")]
		public static double AnsariPout(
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
			// The pipe is built from the same inputs as in AnsariPin, with the caller's length, a
			// vertical 90 degree angle, relative roughness, and ID in inches.
			Pipe pipe = new Pipe(
				Length.FromFeet(pipeLength),
				Angle.FromDegrees(90.0),
				Roughness.From(pipeRoughness),
				Length.FromInches(pipeID));

			// The temperature is the single mid-pipe value in degF. It is applied through the
			// provider rather than given at each end.
			TraverseFluidProvider fluid = new TraverseFluidProvider(
				GasSpecificGravity.From(SGgas),
				Density.FromLbPerFt3(Rho_l),
				Viscosity.FromCP(Ul),
				InterfacialTension.FromDynesPerCm(IFTgl),
				Temperature.FromDegF(T));

			// The pipe and fluid objects are created fresh on every call, so no state is shared
			// between worksheet recalculations.
			CompositeFlowModel model = new AnsariPipeFlowModel(pipe, fluid);

			// P_in is passed as the known pressure. The typed pressure result is read in psi
			// before returning to Excel.
			return model.OutletPressure(
				Pressure.FromPsi(P_in),
				FlowRate.FromBblPerD(Ql),
				FlowRate.FromMmscfPerD(Qg)).Psi;
		}
	}
}
