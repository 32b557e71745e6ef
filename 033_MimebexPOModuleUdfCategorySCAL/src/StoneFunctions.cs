/*
 * Computes three-phase relative permeabilities by Stone's first and second methods from two-phase
 * values the caller has already evaluated at Sw and Sg, so no curve model is built here. Every
 * function first range-checks each of its saturation and relative permeability arguments through
 * the two validators. It then throws if Sw plus Sg leaves negative oil beyond a small tolerance.
 * Only the oil functions combine their inputs; the water and gas functions return their supplied
 * two-phase value once the checks pass, and all results lie in [0, 1].
 */
using System;
using Mimebex.Excel.Functions.Core;

namespace Mimebex.PO.Module.Udf.Category.SCAL;

public static class StoneFunctions
{
    /// <summary>
    /// Tolerance for StoneI_Kro's comparisons: it lets Sw sit up to 1e-12 below Swi and treats So
    /// minus Som at or under 1e-12 as zero. The So sign checks use their own looser -1e-10.
    /// </summary>
    private const double NormalisationFloor = 1e-12;

    #region Stone I and Stone II

    /// <summary>
    /// Expects Krow_Sw and Krog_Sg already scaled so that Krow at Swi is 1, which is why no
    /// endpoint appears in the formula below.
    /// </summary>
    [ExcelUDF(UnicodeName = "PO.SCAL.Stone.I.Kro", Description = "Stone I three-phase oil relative permeability, [fraction]. Stone (1970).")]
    public static double StoneI_Kro(
        [ExcelUDFParameter(UnicodeName = "Sw", Description = "Water saturation, [fraction].")]
        double Sw,
        [ExcelUDFParameter(UnicodeName = "Sg", Description = "Gas saturation, [fraction].")]
        double Sg,
        [ExcelUDFParameter(UnicodeName = "Som", Description = "Minimum oil saturation in three-phase flow, [fraction].")]
        double Som,
        [ExcelUDFParameter(UnicodeName = "Swi", Description = "Irreducible water saturation, [fraction].")]
        double Swi,
        [ExcelUDFParameter(UnicodeName = "Sorw", Description = "Residual oil saturation (water-oil system), [fraction].")]
        double Sorw,
        [ExcelUDFParameter(UnicodeName = "Sgc", Description = "Critical gas saturation, [fraction].")]
        double Sgc,
        [ExcelUDFParameter(UnicodeName = "Slc", Description = "Critical liquid saturation (gas-oil system), [fraction].")]
        double Slc,
        [ExcelUDFParameter(UnicodeName = "Krow_Sw", Description = "Two-phase oil rel perm from water-oil system at Sw, as a fraction of Krow at Swi (Kro* = 1), [fraction].")]
        double Krow_Sw,
        [ExcelUDFParameter(UnicodeName = "Krog_Sg", Description = "Two-phase oil rel perm from gas-oil system at Sg, as a fraction of Krow at Swi (Kro* = 1), [fraction].")]
        double Krog_Sg)
    {
        // Each check throws ArgumentOutOfRangeException naming its argument, so the first
        // out-of-range argument in this order is the one reported.
        ValidateSaturation(Sw, nameof(Sw));
        ValidateSaturation(Sg, nameof(Sg));
        ValidateSaturation(Som, nameof(Som));
        ValidateSaturation(Swi, nameof(Swi));
        ValidateSaturation(Sorw, nameof(Sorw));
        ValidateSaturation(Sgc, nameof(Sgc));
        ValidateSaturation(Slc, nameof(Slc));
        ValidateRelPerm(Krow_Sw, nameof(Krow_Sw));
        ValidateRelPerm(Krog_Sg, nameof(Krog_Sg));

        double So = 1.0 - Sw - Sg;
        // The -1e-10 allowance lets sheet rounding such as Sw + Sg = 1.00000000001 (So = -1e-11)
        // through instead of throwing.
        if (So < -1e-10)
        {
            throw new ArgumentException("Oil saturation (1 - Sw - Sg) cannot be negative");
        }

        // Stone I is defined from the irreducible water saturation Swi upward.
        if (Sw < Swi - NormalisationFloor)
        {
            // Sw may be up to NormalisationFloor below Swi, so a value equal to Swi after rounding
            // still passes.
            throw new ArgumentException("Stone I is undefined below the irreducible water saturation: Sw must be at least Swi.", nameof(Sw));
        }

        // At or below the minimum oil saturation Som the oil relative permeability is zero.
        double numerator = So - Som;
        // So within 1e-12 of Som, or below it, gives zero; this also absorbs the slightly negative
        // So admitted above.
        if (numerator <= NormalisationFloor)
        {
            return 0.0;
        }

        // Width of the mobile oil range; when Swi + Som reaches 1 no oil can move, and returning
        // zero avoids dividing by zero.
        double denominator = (1.0 - Swi) - Som;
        if (denominator <= 0.0)
        {
            return 0.0;
        }

        // Normalised oil saturation Son = (So - Som)/(1 - Swi - Som).
        double Kro_ref = Math.Clamp(numerator / denominator, 0.0, 1.0);
        // (So - Som + Sg)/(1 - Swi - Som) reduces to (1 - Sw - Som)/(1 - Swi - Som), that is 1 -
        // Swn.
        double Krow_denom = (numerator + Sg) / denominator;
        // (So - Som + Sw - Swi)/(1 - Swi - Som) reduces to (1 - Sg - Swi - Som)/(1 - Swi - Som),
        // that is 1 - Sgn.
        double Krog_denom = (numerator + Sw - Swi) / denominator;

        if (Krow_denom <= NormalisationFloor)
        {
            throw new ArgumentException("Stone I is undefined here: 1 - Swn = (1 - Sw - Som)/(1 - Swi - Som) is zero or negative.", nameof(Sw));
        }

        if (Krog_denom <= NormalisationFloor)
        {
            throw new ArgumentException("Stone I is undefined here: 1 - Sgn = (1 - Swi - Som - Sg)/(1 - Swi - Som) is zero or negative (Sw is below Swi).", nameof(Sg));
        }

        // kro = Son * Krow/(1 - Swn) * Krog/(1 - Sgn). Example: Sw 0.3, Sg 0.2, Swi 0.2 and Som
        // 0.1 give So 0.5, Son 0.571, 1 - Swn 0.857 and 1 - Sgn 0.714. With Krow 0.5 and Krog 0.6
        // that is 0.571 * 0.583 * 0.84 = 0.28.
        double kro = Kro_ref * (Krow_Sw / Krow_denom) * (Krog_Sg / Krog_denom);
        // Dividing by small 1 - Swn or 1 - Sgn can push the product above 1, which the clamp caps.
        return Math.Clamp(kro, 0.0, 1.0);
    }

    [ExcelUDF(UnicodeName = "PO.SCAL.Stone.I.Krw", Description = "Stone I three-phase water relative permeability, [fraction]. Equal to two-phase Krw.")]
    public static double StoneI_Krw(
        [ExcelUDFParameter(UnicodeName = "Sw", Description = "Water saturation, [fraction].")]
        double Sw,
        [ExcelUDFParameter(UnicodeName = "Sg", Description = "Gas saturation, [fraction].")]
        double Sg,
        [ExcelUDFParameter(UnicodeName = "Swi", Description = "Irreducible water saturation, [fraction].")]
        double Swi,
        [ExcelUDFParameter(UnicodeName = "Sorw", Description = "Residual oil saturation (water-oil system), [fraction].")]
        double Sorw,
        [ExcelUDFParameter(UnicodeName = "Krw_Sw", Description = "Two-phase water rel perm at Sw, [fraction].")]
        double Krw_Sw)
    {
        ValidateSaturation(Sw, nameof(Sw));
        ValidateSaturation(Sg, nameof(Sg));
        ValidateSaturation(Swi, nameof(Swi));
        ValidateSaturation(Sorw, nameof(Sorw));
        ValidateRelPerm(Krw_Sw, nameof(Krw_Sw));

        // Checked even though the result ignores So, so an impossible Sw and Sg pair throws
        // instead of returning Krw_Sw.
        double So = 1.0 - Sw - Sg;
        if (So < -1e-10)
        {
            throw new ArgumentException("Oil saturation (1 - Sw - Sg) cannot be negative");
        }

        // ValidateRelPerm has already confined Krw_Sw to [0, 1], so the clamp leaves it unchanged.
        return Math.Clamp(Krw_Sw, 0.0, 1.0);
    }

    [ExcelUDF(UnicodeName = "PO.SCAL.Stone.I.Krg", Description = "Stone I three-phase gas relative permeability, [fraction]. Equal to two-phase Krg.")]
    public static double StoneI_Krg(
        [ExcelUDFParameter(UnicodeName = "Sw", Description = "Water saturation, [fraction].")]
        double Sw,
        [ExcelUDFParameter(UnicodeName = "Sg", Description = "Gas saturation, [fraction].")]
        double Sg,
        [ExcelUDFParameter(UnicodeName = "Sgc", Description = "Critical gas saturation, [fraction].")]
        double Sgc,
        [ExcelUDFParameter(UnicodeName = "Slc", Description = "Critical liquid saturation (gas-oil system), [fraction].")]
        double Slc,
        [ExcelUDFParameter(UnicodeName = "Krg_Sg", Description = "Two-phase gas rel perm at Sg, [fraction].")]
        double Krg_Sg)
    {
        ValidateSaturation(Sw, nameof(Sw));
        ValidateSaturation(Sg, nameof(Sg));
        ValidateSaturation(Sgc, nameof(Sgc));
        ValidateSaturation(Slc, nameof(Slc));
        ValidateRelPerm(Krg_Sg, nameof(Krg_Sg));

        double So = 1.0 - Sw - Sg;
        if (So < -1e-10)
        {
            throw new ArgumentException("Oil saturation (1 - Sw - Sg) cannot be negative");
        }

        // As in StoneI_Krw, the gas value passes through unchanged once Sw and Sg are shown to
        // leave non-negative oil.
        return Math.Clamp(Krg_Sg, 0.0, 1.0);
    }

    /// <summary>
    /// Takes the endpoint Krow at Swi as 1, which is why the formula below divides and multiplies
    /// by 1.0.
    /// </summary>
    [ExcelUDF(UnicodeName = "PO.SCAL.Stone.II.Kro", Description = "Stone II three-phase oil relative permeability, [fraction]. Stone (1973).")]
    public static double StoneII_Kro(
        [ExcelUDFParameter(UnicodeName = "Sw", Description = "Water saturation, [fraction].")]
        double Sw,
        [ExcelUDFParameter(UnicodeName = "Sg", Description = "Gas saturation, [fraction].")]
        double Sg,
        [ExcelUDFParameter(UnicodeName = "Swi", Description = "Irreducible water saturation, [fraction].")]
        double Swi,
        [ExcelUDFParameter(UnicodeName = "Sorw", Description = "Residual oil saturation (water-oil system), [fraction].")]
        double Sorw,
        [ExcelUDFParameter(UnicodeName = "Sgc", Description = "Critical gas saturation, [fraction].")]
        double Sgc,
        [ExcelUDFParameter(UnicodeName = "Slc", Description = "Critical liquid saturation (gas-oil system), [fraction].")]
        double Slc,
        [ExcelUDFParameter(UnicodeName = "Krow_Sw", Description = "Two-phase oil rel perm from water-oil system at Sw, [fraction].")]
        double Krow_Sw,
        [ExcelUDFParameter(UnicodeName = "Krog_Sg", Description = "Two-phase oil rel perm from gas-oil system at Sg, [fraction].")]
        double Krog_Sg,
        [ExcelUDFParameter(UnicodeName = "Krw_Sw", Description = "Two-phase water rel perm at Sw, [fraction].")]
        double Krw_Sw,
        [ExcelUDFParameter(UnicodeName = "Krg_Sg", Description = "Two-phase gas rel perm at Sg, [fraction].")]
        double Krg_Sg)
    {
        ValidateSaturation(Sw, nameof(Sw));
        ValidateSaturation(Sg, nameof(Sg));
        ValidateSaturation(Swi, nameof(Swi));
        ValidateSaturation(Sorw, nameof(Sorw));
        ValidateSaturation(Sgc, nameof(Sgc));
        ValidateSaturation(Slc, nameof(Slc));
        ValidateRelPerm(Krow_Sw, nameof(Krow_Sw));
        ValidateRelPerm(Krog_Sg, nameof(Krog_Sg));
        ValidateRelPerm(Krw_Sw, nameof(Krw_Sw));
        ValidateRelPerm(Krg_Sg, nameof(Krg_Sg));

        double So = 1.0 - Sw - Sg;
        if (So < -1e-10)
        {
            throw new ArgumentException("Oil saturation (1 - Sw - Sg) cannot be negative");
        }

        if (So <= 0.0)
        {
            return 0.0;
        }

        // Krow over an endpoint of 1, plus Krw; sumGas is the gas-oil counterpart.
        double sumWater = (Krow_Sw / 1.0) + Krw_Sw;
        double sumGas = (Krog_Sg / 1.0) + Krg_Sg;
        double product = sumWater * sumGas;
        // kro = (Krow + Krw)(Krog + Krg) - Krw - Krg. Example: Krow 0.5, Krw 0.1, Krog 0.6 and Krg
        // 0.2 give 0.6 * 0.8 - 0.3 = 0.18.
        double kro = 1.0 * (product - Krw_Sw - Krg_Sg);
        // The expression goes negative when the water and gas terms outweigh the product. For
        // example, Krow 0.1, Krw 0.3, Krog 0.1 and Krg 0.3 give 0.16 - 0.6 = -0.44, which clamps
        // to 0.
        return Math.Clamp(kro, 0.0, 1.0);
    }

    [ExcelUDF(UnicodeName = "PO.SCAL.Stone.II.Krw", Description = "Stone II three-phase water relative permeability, [fraction]. Equal to two-phase Krw.")]
    public static double StoneII_Krw(
        [ExcelUDFParameter(UnicodeName = "Sw", Description = "Water saturation, [fraction].")]
        double Sw,
        [ExcelUDFParameter(UnicodeName = "Sg", Description = "Gas saturation, [fraction].")]
        double Sg,
        [ExcelUDFParameter(UnicodeName = "Swi", Description = "Irreducible water saturation, [fraction].")]
        double Swi,
        [ExcelUDFParameter(UnicodeName = "Sorw", Description = "Residual oil saturation (water-oil system), [fraction].")]
        double Sorw,
        [ExcelUDFParameter(UnicodeName = "Krw_Sw", Description = "Two-phase water rel perm at Sw, [fraction].")]
        double Krw_Sw)
    {
        ValidateSaturation(Sw, nameof(Sw));
        ValidateSaturation(Sg, nameof(Sg));
        ValidateSaturation(Swi, nameof(Swi));
        ValidateSaturation(Sorw, nameof(Sorw));
        ValidateRelPerm(Krw_Sw, nameof(Krw_Sw));

        double So = 1.0 - Sw - Sg;
        if (So < -1e-10)
        {
            throw new ArgumentException("Oil saturation (1 - Sw - Sg) cannot be negative");
        }

        // As in Stone I, the water value is returned as given once the checks pass.
        return Math.Clamp(Krw_Sw, 0.0, 1.0);
    }

    [ExcelUDF(UnicodeName = "PO.SCAL.Stone.II.Krg", Description = "Stone II three-phase gas relative permeability, [fraction]. Equal to two-phase Krg.")]
    public static double StoneII_Krg(
        [ExcelUDFParameter(UnicodeName = "Sw", Description = "Water saturation, [fraction].")]
        double Sw,
        [ExcelUDFParameter(UnicodeName = "Sg", Description = "Gas saturation, [fraction].")]
        double Sg,
        [ExcelUDFParameter(UnicodeName = "Sgc", Description = "Critical gas saturation, [fraction].")]
        double Sgc,
        [ExcelUDFParameter(UnicodeName = "Slc", Description = "Critical liquid saturation (gas-oil system), [fraction].")]
        double Slc,
        [ExcelUDFParameter(UnicodeName = "Krg_Sg", Description = "Two-phase gas rel perm at Sg, [fraction].")]
        double Krg_Sg)
    {
        ValidateSaturation(Sw, nameof(Sw));
        ValidateSaturation(Sg, nameof(Sg));
        ValidateSaturation(Sgc, nameof(Sgc));
        ValidateSaturation(Slc, nameof(Slc));
        ValidateRelPerm(Krg_Sg, nameof(Krg_Sg));

        double So = 1.0 - Sw - Sg;
        if (So < -1e-10)
        {
            throw new ArgumentException("Oil saturation (1 - Sw - Sg) cannot be negative");
        }

        // Gas value returned as given; of the three Stone II functions, only the oil one combines
        // its inputs.
        return Math.Clamp(Krg_Sg, 0.0, 1.0);
    }

    #endregion

    /// <summary>
    /// Closed range, so 0 and 1 themselves pass; the exception carries both the parameter name and
    /// the rejected value.
    /// </summary>
    private static void ValidateSaturation(double value, string paramName)
    {
        if (value < 0.0 || value > 1.0)
        {
            throw new ArgumentOutOfRangeException(paramName, value, "Saturation must be between 0 and 1");
        }
    }

    /// <summary>
    /// Same bounds as ValidateSaturation; only the message text differs.
    /// </summary>
    private static void ValidateRelPerm(double value, string paramName)
    {
        if (value < 0.0 || value > 1.0)
        {
            throw new ArgumentOutOfRangeException(paramName, value, "Relative permeability must be between 0 and 1");
        }
    }
}
