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
		/// Same inputs and construction as AnsariGrad, with only the model class differing, so the
		/// two can be compared cell for cell.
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
			// A gradient call takes no length, so the length this Pipe requires is fixed at 100
			// ft. The 90 degree angle makes the pipe vertical, and roughness is relative.
			Pipe pipe = new Pipe(
				Length.FromFeet(100.0),
				Angle.FromDegrees(90.0),
				Roughness.From(pipeRoughness),
				Length.FromInches(pipeID));

			// Gas density and viscosity come before the liquid pair here, the reverse of the
			// parameter list. The arguments are same-typed measures, so a swap would still
			// compile.
			DirectFluidProvider fluid = new DirectFluidProvider(
				Density.FromLbPerFt3(Rho_g),
				Viscosity.FromCP(Ug),
				Density.FromLbPerFt3(Rho_l),
				Viscosity.FromCP(Ul),
				InterfacialTension.FromDynesPerCm(IFTgl),
				VolumeFactor.FromBblPerStb(Bl),
				VolumeFactor.FromRcfPerScf(Bg),
				SolutionRelation.FromScfPerStb(Rs));

			// Only this model class separates the function from AnsariGrad.
			CompositeFlowModel model = new AzizPipeFlowModel(pipe, fluid);

			return model.PressureGradient(
				FlowRate.FromBblPerD(Ql),
				FlowRate.FromMmscfPerD(Qg),
				Pressure.FromPsi(P)).PsiPerFt;
		}
	}
}
