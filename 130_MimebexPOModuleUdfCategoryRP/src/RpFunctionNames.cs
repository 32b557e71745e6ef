/*
 * Holds the dotted names under which the rod-pump spreadsheet functions are registered. The
 * function classes pass these constants as UnicodeName in their ExcelUDF attributes, so each
 * string is the name a worksheet formula calls. Attribute arguments must be compile-time
 * constants, which is why these are const fields and not static readonly ones.
 */
namespace Mimebex.PO.Module.Udf.Category.RP;

/// <summary>
/// Every value here is distinct. Each is grouped by the segment after "PO.RP" (Pump, Rod, Load,
/// Torque). Several descriptions in TorqueFunctions quote these names as plain text, so changing a
/// value also means editing those descriptions by hand.
/// </summary>
public static class RpFunctionNames
{
	public const string PumpDisplacement = "PO.RP.Pump.Displacement";
	public const string PumpDisplacementFromDiameter = "PO.RP.Pump.Displacement.FromDiameter";
	public const string PumpDispEff = "PO.RP.Pump.Disp.Eff";
	public const string PumpFillage = "PO.RP.Pump.Fillage";
	public const string PumpVolEff = "PO.RP.Pump.VolEff";
	public const string PumpStrokeEff = "PO.RP.Pump.Stroke.Eff";
	public const string PumpPsub = "PO.RP.Pump.Psub";
	public const string PumpPIP = "PO.RP.Pump.PIP";

	public const string RodWair = "PO.RP.Rod.Wair";
	public const string RodWbuoy = "PO.RP.Rod.Wbuoy";
	public const string RodArea = "PO.RP.Rod.Area";
	public const string RodWft = "PO.RP.Rod.Wft";
	public const string RodStretchFluidLoad = "PO.RP.Rod.Stretch.FluidLoad";
	public const string RodStretchRodWeight = "PO.RP.Rod.Stretch.RodWeight";
	public const string RodStretchTotal = "PO.RP.Rod.Stretch.Total";
	public const string RodMaxStress = "PO.RP.Rod.MaxStress";
	public const string RodMinStress = "PO.RP.Rod.MinStress";
	public const string RodStressRange = "PO.RP.Rod.StressRange";

	public const string LoadFluidLoad = "PO.RP.Load.FluidLoad";
	public const string LoadPprl = "PO.RP.Load.PPRL";
	public const string LoadMprl = "PO.RP.Load.MPRL";
	public const string LoadPprlSimple = "PO.RP.Load.PPRL.Simple";
	public const string LoadMprlSimple = "PO.RP.Load.MPRL.Simple";
	public const string LoadRange = "PO.RP.Load.Range";

	public const string TorqueIdealCbe = "PO.RP.Torque.IdealCBE";
	public const string TorqueIdealCbeLoads = "PO.RP.Torque.IdealCBE.Loads";
	public const string TorqueAdjustment = "PO.RP.Torque.Adjustment";
	public const string TorqueNet = "PO.RP.Torque.Net";
	public const string TorquePeak = "PO.RP.Torque.Peak";
	public const string TorquePrhp = "PO.RP.Torque.PRHP";
	/// <summary>
	/// These later entries sit under the Torque block but keep their own Pump, Rod and Load
	/// prefixes. The string decides the function's registered name, not its position in the class.
	/// </summary>
	public const string PumpOvertravel = "PO.RP.Pump.Overtravel";
	public const string PumpNetLift = "PO.RP.Pump.NetLift";
	public const string RodWftCoupled = "PO.RP.Rod.Wft.Coupled";
	public const string RodNres = "PO.RP.Rod.Nres";
	public const string LoadNmax = "PO.RP.Load.Nmax";
	public const string LoadF1Mills = "PO.RP.Load.F1.Mills";
	public const string LoadF2Mills = "PO.RP.Load.F2.Mills";
	public const string LoadPprlMills = "PO.RP.Load.PPRL.Mills";
	public const string LoadMprlMills = "PO.RP.Load.MPRL.Mills";
	public const string TorquePrhpFromCard = "PO.RP.Torque.PRHP.FromCard";
	public const string TorqueHhp = "PO.RP.Torque.HHP";
	public const string TorqueFhp = "PO.RP.Torque.FHP";
	public const string TorquePmhp = "PO.RP.Torque.PMHP";
}
