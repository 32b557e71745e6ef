/*
 * Exposes rod-pump torque, counterbalance and horsepower calculations as worksheet functions. Each
 * call is forwarded unchanged to the matching method of Torque, and no validation, unit conversion
 * or state lives here. The functions chain through worksheet cells rather than through calls: a
 * result from IdealCBE or IdealCBEFromLoads feeds Adjustment, and net lift feeds
 * HydraulicHorsepower. The result of HydraulicHorsepower, together with FrictionHorsepower, then
 * feeds PrimeMoverHorsepower.
 */
using Mimebex.Engineering.AL.RP;
using Mimebex.Excel.Functions.Core;

namespace Mimebex.PO.Module.Udf.Category.RP;

/// <summary>
/// Each method takes its registered name from RpFunctionNames. Each parameter's UnicodeName is the
/// short symbol given to the worksheet, so renaming a C# parameter leaves that symbol unchanged.
/// </summary>
public static class TorqueFunctions
{
	[ExcelUDF(
	    UnicodeName = RpFunctionNames.TorqueIdealCbe,
	    Description = "Calculates ideal counterbalance effect from rod weight and fluid load, [lbf].")]
	public static double IdealCBE(
	    [ExcelUDFParameter(
	        UnicodeName = "Wrf",
	        Description = "Buoyant rod weight, [lbf].")] double buoyantRodWeight,
	    [ExcelUDFParameter(
	        UnicodeName = "Fo",
	        Description = "Fluid load, [lbf].")] double fluidLoad)
	{
	    // This is one of two routes to the ideal counterbalance: from buoyant rod weight and fluid
	    // load here, or from peak and minimum loads in IdealCBEFromLoads. Either result can serve
	    // as the CBEi input to Adjustment.
	    return Torque.IdealCounterbalanceEffect(buoyantRodWeight, fluidLoad);
	}

	[ExcelUDF(
	    UnicodeName = RpFunctionNames.TorqueIdealCbeLoads,
	    Description = "Calculates ideal counterbalance effect from PPRL and MPRL, [lbf].")]
	public static double IdealCBEFromLoads(
	    [ExcelUDFParameter(
	        UnicodeName = "PPRL",
	        Description = "Peak polished rod load, [lbf].")] double pprl,
	    [ExcelUDFParameter(
	        UnicodeName = "MPRL",
	        Description = "Minimum polished rod load, [lbf].")] double mprl)
	{
	    return Torque.IdealCounterbalanceEffectFromLoads(pprl, mprl);
	}

	[ExcelUDF(
	    UnicodeName = RpFunctionNames.TorqueAdjustment,
	    Description = "Calculates counterbalance adjustment needed, [lbf]. Positive = add weight.")]
	public static double Adjustment(
	    [ExcelUDFParameter(
	        UnicodeName = "CBEi",
	        Description = "Ideal counterbalance effect, [lbf].")] double idealCbe,
	    [ExcelUDFParameter(
	        UnicodeName = "CBEa",
	        Description = "Actual counterbalance effect, [lbf].")] double actualCbe)
	{
	    // Per the description, a positive result means weight should be added. Argument order
	    // matters: ideal first, then actual, exactly as passed on to CounterbalanceAdjustment.
	    return Torque.CounterbalanceAdjustment(idealCbe, actualCbe);
	}

	[ExcelUDF(
	    UnicodeName = RpFunctionNames.TorqueNet,
	    Description = "Calculates net gearbox torque at a given crank angle, [lbf.in].")]
	public static double Net(
	    [ExcelUDFParameter(
	        UnicodeName = "PRL",
	        Description = "Polished rod load at this position, [lbf].")] double polishedRodLoad,
	    [ExcelUDFParameter(
	        UnicodeName = "CBE",
	        Description = "Counterbalance effect at this position, [lbf].")] double counterbalanceEffect,
	    [ExcelUDFParameter(
	        UnicodeName = "TF",
	        Description = "Torque factor for unit geometry, [in].")] double torqueFactor)
	{
	    // Evaluates one crank position per call; a torque curve needs one call per angle, each
	    // with that angle's load, counterbalance effect and torque factor.
	    return Torque.NetTorque(polishedRodLoad, counterbalanceEffect, torqueFactor);
	}

	[ExcelUDF(
	    UnicodeName = RpFunctionNames.TorquePeak,
	    Description = "Calculates estimated peak net torque (simplified), [lbf.in].")]
	public static double Peak(
	    [ExcelUDFParameter(
	        UnicodeName = "PPRL",
	        Description = "Peak polished rod load, [lbf].")] double pprl,
	    [ExcelUDFParameter(
	        UnicodeName = "MPRL",
	        Description = "Minimum polished rod load, [lbf].")] double mprl,
	    [ExcelUDFParameter(
	        UnicodeName = "S",
	        Description = "Surface stroke length, [in].")] double strokeLength)
	{
	    // Described as a simplified estimate that uses only the load extremes and stroke, with no
	    // torque factor, unlike the per-angle Net.
	    return Torque.PeakNetTorqueEstimate(pprl, mprl, strokeLength);
	}

	[ExcelUDF(
	    UnicodeName = RpFunctionNames.TorquePrhp,
	    Description = "Calculates polished rod horsepower from the dynamometer card work load, [hp].")]
	public static double PRHP(
	    [ExcelUDFParameter(
	        UnicodeName = "W",
	        Description = "Card work load: average upstroke load minus average downstroke load (C*A2/L on the dynamometer card), [lbf].")] double cardWorkLoad,
	    [ExcelUDFParameter(
	        UnicodeName = "S",
	        Description = "Surface stroke length, [in].")] double strokeLength,
	    [ExcelUDFParameter(
	        UnicodeName = "N",
	        Description = "Pumping speed, [SPM].")] double pumpingSpeed)
	{
	    // Takes the work load already reduced from the card, whereas PRHPFromCard takes the raw
	    // card readings; both descriptions define W as C·A2/L_card.
	    return Torque.PolishedRodHorsepower(cardWorkLoad, strokeLength, pumpingSpeed);
	}

	[ExcelUDF(
	    UnicodeName = RpFunctionNames.TorquePrhpFromCard,
	    Description = "Calculates polished rod horsepower from dynamometer card dimensions, PRHP = C·S·N·A2/(33,000·12·L) (Guo Section 18.4), [hp].")]
	public static double PRHPFromCard(
	    [ExcelUDFParameter(
	        UnicodeName = "C",
	        Description = "Dynamometer constant, [lbf/in].")] double dynamometerConstant,
	    [ExcelUDFParameter(
	        UnicodeName = "A2",
	        Description = "Upper area of the card (work for fluid lift and friction), [in2].")] double upperCardArea,
	    [ExcelUDFParameter(
	        UnicodeName = "L_card",
	        Description = "Card length, [in].")] double cardLength,
	    [ExcelUDFParameter(
	        UnicodeName = "S",
	        Description = "Surface stroke length, [in].")] double strokeLength,
	    [ExcelUDFParameter(
	        UnicodeName = "N",
	        Description = "Pumping speed, [SPM].")] double pumpingSpeed)
	{
	    // By the formula in the description, C=100 lbf/in, A2=2 in2, L_card=4 in, S=100 in and
	    // N=10 SPM give 100·100·10·2/(33000·12·4) ≈ 0.126 hp. This matches PRHP with W = 100·2/4 =
	    // 50 lbf. The 12 in the divisor turns the stroke length from inches into feet.
	    return Torque.PolishedRodHorsepowerFromCard(dynamometerConstant, upperCardArea, cardLength, strokeLength, pumpingSpeed);
	}
	[ExcelUDF(
	    UnicodeName = RpFunctionNames.TorqueHhp,
	    Description = "Calculates the hydraulic horsepower to lift the produced liquid, P_h = 7.36e-6·q·SG·L_N (Economides Eq. 20-13), [hp].")]
	public static double HydraulicHorsepower(
	    [ExcelUDFParameter(
	        UnicodeName = "q",
	        Description = "Downhole liquid rate the pump displaces, [bbl/d].")] double liquidRate,
	    [ExcelUDFParameter(
	        UnicodeName = "SG",
	        Description = "Produced liquid specific gravity (water = 1), [dimensionless].")] double liquidSpecificGravity,
	    [ExcelUDFParameter(
	        UnicodeName = "L_N",
	        Description = "Net lift, from PO.RP.Pump.NetLift, [ft].")] double netLift)
	{
	    // Net lift is in feet, while every stroke input in this class is in inches; q is the
	    // downhole rate the pump displaces, in bbl/d.
	    return Torque.HydraulicHorsepower(liquidRate, liquidSpecificGravity, netLift);
	}

	[ExcelUDF(
	    UnicodeName = RpFunctionNames.TorqueFhp,
	    Description = "Calculates the horsepower lost to friction in the pump, polished rod and rod string, P_f = 6.31e-7·Wr·S·N (Economides Eq. 20-15), [hp].")]
	public static double FrictionHorsepower(
	    [ExcelUDFParameter(
	        UnicodeName = "Wr",
	        Description = "Rod string weight, for example PO.RP.Rod.Wft.Coupled times its length, [lbm].")] double rodStringWeight,
	    [ExcelUDFParameter(
	        UnicodeName = "S",
	        Description = "Surface stroke length, [in].")] double strokeLength,
	    [ExcelUDFParameter(
	        UnicodeName = "N",
	        Description = "Pumping speed, [SPM].")] double pumpingSpeed)
	{
	    // Rod weight here is in lbm, unlike the lbf loads elsewhere in this class. Per the
	    // description, it can come from Rod.Wft.Coupled times the string length.
	    return Torque.FrictionHorsepower(rodStringWeight, strokeLength, pumpingSpeed);
	}

	[ExcelUDF(
	    UnicodeName = RpFunctionNames.TorquePmhp,
	    Description = "Calculates the prime mover horsepower, P_pm = Fs·(P_h + P_f) (Economides Eq. 20-12), [hp].")]
	public static double PrimeMoverHorsepower(
	    [ExcelUDFParameter(
	        UnicodeName = "P_h",
	        Description = "Hydraulic horsepower, from PO.RP.Torque.HHP, [hp].")] double hydraulicHorsepower,
	    [ExcelUDFParameter(
	        UnicodeName = "P_f",
	        Description = "Friction horsepower, from PO.RP.Torque.FHP, [hp].")] double frictionHorsepower,
	    [ExcelUDFParameter(
	        UnicodeName = "Fs",
	        Description = "Safety factor, at least 1 (1.25 to 1.5 is usual), [dimensionless].")] double safetyFactor)
	{
	    // By the described formula, P_h=10 hp, P_f=2 hp and Fs=1.25 give 1.25·(10+2) = 15 hp. The
	    // stated minimum of 1 for Fs is not checked in this wrapper.
	    return Torque.PrimeMoverHorsepower(hydraulicHorsepower, frictionHorsepower, safetyFactor);
	}
}
