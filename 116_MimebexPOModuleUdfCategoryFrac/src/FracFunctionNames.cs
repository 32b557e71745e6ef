/*
 * Holds the worksheet names of the fracturing UDFs as compile-time string constants, grouped by
 * PKN, KGD and radial models, leakoff, proppant transport and well coupling. The wrapper classes
 * use these constants as the UnicodeName of their ExcelUDF attributes, so each constant fixes the
 * name a worksheet calls one function by. For example, Proppant_StokesVelocity becomes
 * "PO.FRAC.Proppant.Vs.Stokes".
 */
namespace Mimebex.PO.Module.Udf.Category.Frac;

/// <summary>
/// Function name constants for Excel UDF registration.
/// </summary>
public static class FracFunctionNames
{
    /// <summary>
    /// Every name below is built from this prefix by constant string interpolation, which C# allows
    /// only because Prefix and every other piece are const strings. Changing the prefix renames all
    /// functions at once. Because these are const, other assemblies copy the values when they
    /// compile, so they must be rebuilt to see a change.
    /// </summary>
    public const string Prefix = "PO.FRAC.";

    // PKN Model Functions
    public const string PKN_Width = $"{Prefix}PKN.Width";
    /// <summary>
    /// Width and Width.NoLoss are separate names. Keep every value distinct, because two equal
    /// constants would give two UDFs the same worksheet name.
    /// </summary>
    public const string PKN_WidthNoLoss = $"{Prefix}PKN.Width.NoLoss";
    public const string PKN_WidthWithLeakoff = $"{Prefix}PKN.Width.Leakoff";
    public const string PKN_LengthNoLoss = $"{Prefix}PKN.Length.NoLoss";
    public const string PKN_LengthWithLeakoff = $"{Prefix}PKN.Length.Leakoff";
    public const string PKN_NetPressure = $"{Prefix}PKN.Pnet";
    public const string PKN_Volume = $"{Prefix}PKN.Volume";
    public const string PKN_AvgWidth = $"{Prefix}PKN.Wavg";

    // KGD Model Functions
    public const string KGD_Width = $"{Prefix}KGD.Width";
    public const string KGD_WidthGeneral = $"{Prefix}KGD.Width.General";
    public const string KGD_LengthNoLoss = $"{Prefix}KGD.Length.NoLoss";
    public const string KGD_LengthWithLeakoff = $"{Prefix}KGD.Length.Leakoff";
    public const string KGD_NetPressure = $"{Prefix}KGD.Pnet";
    public const string KGD_Volume = $"{Prefix}KGD.Volume";
    public const string KGD_AvgWidth = $"{Prefix}KGD.Wavg";

    // Radial Model Functions
    public const string Radial_Width = $"{Prefix}Radial.Width";
    public const string Radial_RadiusNoLoss = $"{Prefix}Radial.Radius.NoLoss";
    public const string Radial_RadiusWithLeakoff = $"{Prefix}Radial.Radius.Leakoff";
    public const string Radial_NetPressure = $"{Prefix}Radial.Pnet";
    public const string Radial_Volume = $"{Prefix}Radial.Volume";
    public const string Radial_AvgWidth = $"{Prefix}Radial.Wavg";

    // Leakoff Functions
    public const string Leakoff_Velocity = $"{Prefix}Leakoff.Velocity";
    public const string Leakoff_Cumulative = $"{Prefix}Leakoff.Cumulative";
    public const string Leakoff_TotalVolume = $"{Prefix}Leakoff.Vol";
    public const string Leakoff_Coefficient = $"{Prefix}Leakoff.CL";
    public const string Leakoff_CoefficientCv = $"{Prefix}Leakoff.Cv";
    public const string Leakoff_CoefficientCc = $"{Prefix}Leakoff.Cc";
    public const string Leakoff_Efficiency = $"{Prefix}Leakoff.Eff";

    // Proppant Transport Functions
    public const string Proppant_StokesVelocity = $"{Prefix}Proppant.Vs.Stokes";
    public const string Proppant_StokesVelocityField = $"{Prefix}Proppant.Vs.StokesField";
    public const string Proppant_HinderedVelocity = $"{Prefix}Proppant.Vs.Hindered";
    public const string Proppant_WallCorrectionFactor = $"{Prefix}Proppant.WallFactor";
    public const string Proppant_SettlingDistance = $"{Prefix}Proppant.Ds";
    public const string Proppant_TransportRatio = $"{Prefix}Proppant.TR";
    public const string Proppant_ReynoldsNumber = $"{Prefix}Proppant.Re";

    // Well-Fracture Coupling Functions
    public const string Well_SkinEq = $"{Prefix}Well.SkinEq";
    public const string Well_Cfd = $"{Prefix}Well.Cfd";
}
