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
		/// Gradient at one point. The caller supplies every fluid property at in-situ conditions,
		/// so all of them must be evaluated at the same P that is passed below.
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
			// Pipe needs a length but a gradient call takes none, so 100 ft is fixed here. The 90
			// degree angle makes the pipe vertical, and roughness is relative, not a height in
			// inches.
			Pipe pipe = new Pipe(
				Length.FromFeet(100.0),
				Angle.FromDegrees(90.0),
				Roughness.From(pipeRoughness),
				Length.FromInches(pipeID));

			// The constructor takes the gas density and viscosity before the liquid pair, the
			// reverse of the parameter list. Every argument is a same-typed measure, so a swap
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

			CompositeFlowModel model = new AnsariPipeFlowModel(pipe, fluid);

			return model.PressureGradient(
				FlowRate.FromBblPerD(Ql),
				FlowRate.FromMmscfPerD(Qg),
				Pressure.FromPsi(P)).PsiPerFt;
		}
	}
}
