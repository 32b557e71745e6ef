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
		/// Solves for the inlet from a known outlet pressure over pipe_length. Gas properties are
		/// derived from SG_gas and temperature instead of being entered.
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
			// Same vertical pipe as the gradient function, but built with the caller's length.
			Pipe pipe = new Pipe(
				Length.FromFeet(pipeLength),
				Angle.FromDegrees(90.0),
				Roughness.From(pipeRoughness),
				Length.FromInches(pipeID));

			// One temperature, the mid-pipe value, serves the whole length. Unlike the gradient
			// functions, no Bl or Rs is passed.
			TraverseFluidProvider fluid = new TraverseFluidProvider(
				GasSpecificGravity.From(SGgas),
				Density.FromLbPerFt3(Rho_l),
				Viscosity.FromCP(Ul),
				InterfacialTension.FromDynesPerCm(IFTgl),
				Temperature.FromDegF(T));

			CompositeFlowModel model = new AnsariPipeFlowModel(pipe, fluid);

			// Pressure is the first argument here, whereas PressureGradient takes it last.
			return model.InletPressure(
				Pressure.FromPsi(P_out),
				FlowRate.FromBblPerD(Ql),
				FlowRate.FromMmscfPerD(Qg)).Psi;
		}
	}
}
