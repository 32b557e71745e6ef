using Mimebex.Excel.Functions.Core;
using Mimebex.Engineering.SF.Choke.MultiPhase;

namespace Mimebex.PO.Module.Udf.Category.SF;

/// <summary>
/// Every member is a stateless pass-through to one correlation class, and each of the five
/// correlations is exposed as the same three functions: rate, wellhead pressure and choke diameter.
/// The UnicodeName values are the names typed in worksheet formulas, so renaming one breaks
/// workbooks that already call it. No input is checked or converted here. Values must already be in
/// psi, inches, bbl/d and SCF/STB, and zero, negative or NaN inputs reach the correlation
/// unchanged.
/// </summary>
public static class CriticalFlowFunctions {

    // ===== GILBERT (1954) FUNCTIONS =====

    /// <summary>
    /// Liquid flow rate using Gilbert (1954) critical flow correlation
    /// </summary>
    /// <param name="Pwh">Wellhead pressure [psi]</param>
    /// <param name="dChoke">Choke diameter [in]</param>
    /// <param name="GLR">Gas-liquid ratio [SCF/STB]</param>
    [ExcelUDF(
        UnicodeName = "PO.SF.CH.Gilbert.Rate",
        Description = "Liquid flow rate using Gilbert (1954) critical flow correlation, [bbl/d]. Widely used for oil wells with gas.")]
    public static double GilbertRate(
        [ExcelUDFParameter(UnicodeName = "Pwh", Description = "Wellhead pressure, [psi].")] double Pwh,
        [ExcelUDFParameter(UnicodeName = "d_choke", Description = "Choke diameter, [in].")] double dChoke,
        [ExcelUDFParameter(UnicodeName = "GLR", Description = "Gas-liquid ratio, [SCF/STB].")] double GLR) {
       
        // Arguments pass through in the order received: pressure, diameter, GLR. Worksheet users
        // see the parameter as d_choke, not dChoke, so only the attribute name is part of the
        // spreadsheet interface.
        return GilbertChoke.Rate(Pwh, dChoke, GLR);
    }

    /// <summary>
    /// Wellhead pressure using Gilbert (1954) correlation
    /// </summary>
    /// <param name="Ql">Liquid rate [bbl/d]</param>
    /// <param name="dChoke">Choke diameter [in]</param>
    /// <param name="GLR">Gas-liquid ratio [SCF/STB]</param>
    [ExcelUDF(
        UnicodeName = "PO.SF.CH.Gilbert.Pwh",
        Description = "Wellhead pressure using Gilbert (1954) critical flow correlation, [psi]. Calculates required pressure for target rate.")]
    public static double GilbertPwh(
        [ExcelUDFParameter(UnicodeName = "Ql", Description = "Liquid rate, [bbl/d].")] double Ql,
        [ExcelUDFParameter(UnicodeName = "d_choke", Description = "Choke diameter, [in].")] double dChoke,
        [ExcelUDFParameter(UnicodeName = "GLR", Description = "Gas-liquid ratio, [SCF/STB].")] double GLR) {
       
        // Rate comes first in this wrapper, unlike the Rate and Size wrappers. Every argument is a
        // double, so swapping Ql and Pwh would still compile and would quietly return a wrong
        // pressure.
        return GilbertChoke.Pressure(Ql, dChoke, GLR);
    }

    /// <summary>
    /// Choke diameter using Gilbert (1954) correlation
    /// </summary>
    /// <param name="Pwh">Wellhead pressure [psi]</param>
    /// <param name="Ql">Liquid rate [bbl/d]</param>
    /// <param name="GLR">Gas-liquid ratio [SCF/STB]</param>
    [ExcelUDF(
        UnicodeName = "PO.SF.CH.Gilbert.Size",
        Description = "Choke diameter using Gilbert (1954) critical flow correlation, [in]. Calculates required choke size for target rate.")]
    public static double GilbertSize(
        [ExcelUDFParameter(UnicodeName = "Pwh", Description = "Wellhead pressure, [psi].")] double Pwh,
        [ExcelUDFParameter(UnicodeName = "Ql", Description = "Liquid rate, [bbl/d].")] double Ql,
        [ExcelUDFParameter(UnicodeName = "GLR", Description = "Gas-liquid ratio, [SCF/STB].")] double GLR) {
       
        // Size takes pressure before rate, the reverse of the Pwh wrapper. The worksheet argument
        // order follows this method signature, so reordering the parameters changes what existing
        // formulas pass in.
        return GilbertChoke.Size(Pwh, Ql, GLR);
    }

    // ===== ROS (1960) FUNCTIONS =====

    /// <summary>
    /// Liquid flow rate using Ros (1960) critical flow correlation
    /// </summary>
    /// <param name="Pwh">Wellhead pressure [psi]</param>
    /// <param name="dChoke">Choke diameter [in]</param>
    /// <param name="GLR">Gas-liquid ratio [SCF/STB]</param>
    [ExcelUDF(
        UnicodeName = "PO.SF.CH.Ros.Rate",
        Description = "Liquid flow rate using Ros (1960) critical flow correlation, [bbl/d].")]
    public static double RosRate(
        [ExcelUDFParameter(UnicodeName = "Pwh", Description = "Wellhead pressure, [psi].")] double Pwh,
        [ExcelUDFParameter(UnicodeName = "d_choke", Description = "Choke diameter, [in].")] double dChoke,
        [ExcelUDFParameter(UnicodeName = "GLR", Description = "Gas-liquid ratio, [SCF/STB].")] double GLR) {
       
        // This keeps the same argument order as the Gilbert rate wrapper: pressure, diameter, GLR.
        // Any order change must be made in both the signature and the call.
        return RosChoke.Rate(Pwh, dChoke, GLR);
    }

    /// <summary>
    /// Wellhead pressure using Ros (1960) correlation
    /// </summary>
    /// <param name="Ql">Liquid rate [bbl/d]</param>
    /// <param name="dChoke">Choke diameter [in]</param>
    /// <param name="GLR">Gas-liquid ratio [SCF/STB]</param>
    [ExcelUDF(
        UnicodeName = "PO.SF.CH.Ros.Pwh",
        Description = "Wellhead pressure using Ros (1960) critical flow correlation, [psi].")]
    public static double RosPwh(
        [ExcelUDFParameter(UnicodeName = "Ql", Description = "Liquid rate, [bbl/d].")] double Ql,
        [ExcelUDFParameter(UnicodeName = "d_choke", Description = "Choke diameter, [in].")] double dChoke,
        [ExcelUDFParameter(UnicodeName = "GLR", Description = "Gas-liquid ratio, [SCF/STB].")] double GLR) {
       
        // Rate is passed first here, matching RosChoke.Pressure's (rate, diameter, GLR) parameter
        // list rather than the order of the Rate wrapper.
        return RosChoke.Pressure(Ql, dChoke, GLR);
    }

    /// <summary>
    /// Choke diameter using Ros (1960) correlation
    /// </summary>
    /// <param name="Pwh">Wellhead pressure [psi]</param>
    /// <param name="Ql">Liquid rate [bbl/d]</param>
    /// <param name="GLR">Gas-liquid ratio [SCF/STB]</param>
    [ExcelUDF(
        UnicodeName = "PO.SF.CH.Ros.Size",
        Description = "Choke diameter using Ros (1960) critical flow correlation, [in].")]
    public static double RosSize(
        [ExcelUDFParameter(UnicodeName = "Pwh", Description = "Wellhead pressure, [psi].")] double Pwh,
        [ExcelUDFParameter(UnicodeName = "Ql", Description = "Liquid rate, [bbl/d].")] double Ql,
        [ExcelUDFParameter(UnicodeName = "GLR", Description = "Gas-liquid ratio, [SCF/STB].")] double GLR) {
       
        // Pressure is passed before rate here. This is the only Ros wrapper where the diameter is
        // the result rather than an argument.
        return RosChoke.Size(Pwh, Ql, GLR);
    }

    // ===== BAXENDELL (1957) FUNCTIONS =====

    /// <summary>
    /// Liquid flow rate using Baxendell (1957) critical flow correlation
    /// </summary>
    /// <param name="Pwh">Wellhead pressure [psi]</param>
    /// <param name="dChoke">Choke diameter [in]</param>
    /// <param name="GLR">Gas-liquid ratio [SCF/STB]</param>
    [ExcelUDF(
        UnicodeName = "PO.SF.CH.Baxendell.Rate",
        Description = "Liquid flow rate using Baxendell (1957) critical flow correlation, [bbl/d]. Developed from Lake Maracaibo field data.")]
    public static double BaxendellRate(
        [ExcelUDFParameter(UnicodeName = "Pwh", Description = "Wellhead pressure, [psi].")] double Pwh,
        [ExcelUDFParameter(UnicodeName = "d_choke", Description = "Choke diameter, [in].")] double dChoke,
        [ExcelUDFParameter(UnicodeName = "GLR", Description = "Gas-liquid ratio, [SCF/STB].")] double GLR) {
       
        // The call has the same shape as the other Rate wrappers, so the worksheet can switch
        // correlations by changing only the function name.
        return BaxendellChoke.Rate(Pwh, dChoke, GLR);
    }

    /// <summary>
    /// Wellhead pressure using Baxendell (1957) correlation
    /// </summary>
    /// <param name="Ql">Liquid rate [bbl/d]</param>
    /// <param name="dChoke">Choke diameter [in]</param>
    /// <param name="GLR">Gas-liquid ratio [SCF/STB]</param>
    [ExcelUDF(
        UnicodeName = "PO.SF.CH.Baxendell.Pwh",
        Description = "Wellhead pressure using Baxendell (1957) critical flow correlation, [psi].")]
    public static double BaxendellPwh(
        [ExcelUDFParameter(UnicodeName = "Ql", Description = "Liquid rate, [bbl/d].")] double Ql,
        [ExcelUDFParameter(UnicodeName = "d_choke", Description = "Choke diameter, [in].")] double dChoke,
        [ExcelUDFParameter(UnicodeName = "GLR", Description = "Gas-liquid ratio, [SCF/STB].")] double GLR) {
       
        // Rate is passed first, as in every Pwh wrapper in this class.
        return BaxendellChoke.Pressure(Ql, dChoke, GLR);
    }

    /// <summary>
    /// Choke diameter using Baxendell (1957) correlation
    /// </summary>
    /// <param name="Pwh">Wellhead pressure [psi]</param>
    /// <param name="Ql">Liquid rate [bbl/d]</param>
    /// <param name="GLR">Gas-liquid ratio [SCF/STB]</param>
    [ExcelUDF(
        UnicodeName = "PO.SF.CH.Baxendell.Size",
        Description = "Choke diameter using Baxendell (1957) critical flow correlation, [in].")]
    public static double BaxendellSize(
        [ExcelUDFParameter(UnicodeName = "Pwh", Description = "Wellhead pressure, [psi].")] double Pwh,
        [ExcelUDFParameter(UnicodeName = "Ql", Description = "Liquid rate, [bbl/d].")] double Ql,
        [ExcelUDFParameter(UnicodeName = "GLR", Description = "Gas-liquid ratio, [SCF/STB].")] double GLR) {
       
        // Pressure is passed before rate, as in every Size wrapper in this class.
        return BaxendellChoke.Size(Pwh, Ql, GLR);
    }

    // ===== ACHONG (1961) FUNCTIONS =====

    /// <summary>
    /// Liquid flow rate using Achong (1961) critical flow correlation
    /// </summary>
    /// <param name="Pwh">Wellhead pressure [psi]</param>
    /// <param name="dChoke">Choke diameter [in]</param>
    /// <param name="GLR">Gas-liquid ratio [SCF/STB]</param>
    [ExcelUDF(
        UnicodeName = "PO.SF.CH.Achong.Rate",
        Description = "Liquid flow rate using Achong (1961) critical flow correlation, [bbl/d]. Modified Gilbert for Lake Maracaibo conditions.")]
    public static double AchongRate(
        [ExcelUDFParameter(UnicodeName = "Pwh", Description = "Wellhead pressure, [psi].")] double Pwh,
        [ExcelUDFParameter(UnicodeName = "d_choke", Description = "Choke diameter, [in].")] double dChoke,
        [ExcelUDFParameter(UnicodeName = "GLR", Description = "Gas-liquid ratio, [SCF/STB].")] double GLR) {
       
        // Same argument order as the Gilbert and Ros rate wrappers. Nothing from the Gilbert
        // functions is reused here, so each correlation is computed independently.
        return AchongChoke.Rate(Pwh, dChoke, GLR);
    }

    /// <summary>
    /// Wellhead pressure using Achong (1961) correlation
    /// </summary>
    /// <param name="Ql">Liquid rate [bbl/d]</param>
    /// <param name="dChoke">Choke diameter [in]</param>
    /// <param name="GLR">Gas-liquid ratio [SCF/STB]</param>
    [ExcelUDF(
        UnicodeName = "PO.SF.CH.Achong.Pwh",
        Description = "Wellhead pressure using Achong (1961) critical flow correlation, [psi].")]
    public static double AchongPwh(
        [ExcelUDFParameter(UnicodeName = "Ql", Description = "Liquid rate, [bbl/d].")] double Ql,
        [ExcelUDFParameter(UnicodeName = "d_choke", Description = "Choke diameter, [in].")] double dChoke,
        [ExcelUDFParameter(UnicodeName = "GLR", Description = "Gas-liquid ratio, [SCF/STB].")] double GLR) {
       
        // Rate is passed first, matching the Pwh convention used throughout the class.
        return AchongChoke.Pressure(Ql, dChoke, GLR);
    }

    /// <summary>
    /// Choke diameter using Achong (1961) correlation
    /// </summary>
    /// <param name="Pwh">Wellhead pressure [psi]</param>
    /// <param name="Ql">Liquid rate [bbl/d]</param>
    /// <param name="GLR">Gas-liquid ratio [SCF/STB]</param>
    [ExcelUDF(
        UnicodeName = "PO.SF.CH.Achong.Size",
        Description = "Choke diameter using Achong (1961) critical flow correlation, [in].")]
    public static double AchongSize(
        [ExcelUDFParameter(UnicodeName = "Pwh", Description = "Wellhead pressure, [psi].")] double Pwh,
        [ExcelUDFParameter(UnicodeName = "Ql", Description = "Liquid rate, [bbl/d].")] double Ql,
        [ExcelUDFParameter(UnicodeName = "GLR", Description = "Gas-liquid ratio, [SCF/STB].")] double GLR) {
       
        // Pressure is passed before rate, matching the Size convention used throughout the class.
        return AchongChoke.Size(Pwh, Ql, GLR);
    }

    // ===== PILEHVARI (1980) FUNCTIONS =====

    /// <summary>
    /// Liquid flow rate using Pilehvari (1980) critical flow correlation
    /// </summary>
    /// <param name="Pwh">Wellhead pressure [psi]</param>
    /// <param name="dChoke">Choke diameter [in]</param>
    /// <param name="GLR">Gas-liquid ratio [SCF/STB]</param>
    [ExcelUDF(
        UnicodeName = "PO.SF.CH.Pilehvari.Rate",
        Description = "Liquid flow rate using Pilehvari (1980) critical flow correlation, [bbl/d]. Based on U. of Tulsa experimental data.")]
    public static double PilehvariRate(
        [ExcelUDFParameter(UnicodeName = "Pwh", Description = "Wellhead pressure, [psi].")] double Pwh,
        [ExcelUDFParameter(UnicodeName = "d_choke", Description = "Choke diameter, [in].")] double dChoke,
        [ExcelUDFParameter(UnicodeName = "GLR", Description = "Gas-liquid ratio, [SCF/STB].")] double GLR) {
       
        // Same pass-through as the other Rate wrappers. Results from different correlations for
        // the same inputs come only from their own class.
        return PilehvariChoke.Rate(Pwh, dChoke, GLR);
    }

    /// <summary>
    /// Wellhead pressure using Pilehvari (1980) correlation
    /// </summary>
    /// <param name="Ql">Liquid rate [bbl/d]</param>
    /// <param name="dChoke">Choke diameter [in]</param>
    /// <param name="GLR">Gas-liquid ratio [SCF/STB]</param>
    [ExcelUDF(
        UnicodeName = "PO.SF.CH.Pilehvari.Pwh",
        Description = "Wellhead pressure using Pilehvari (1980) critical flow correlation, [psi].")]
    public static double PilehvariPwh(
        [ExcelUDFParameter(UnicodeName = "Ql", Description = "Liquid rate, [bbl/d].")] double Ql,
        [ExcelUDFParameter(UnicodeName = "d_choke", Description = "Choke diameter, [in].")] double dChoke,
        [ExcelUDFParameter(UnicodeName = "GLR", Description = "Gas-liquid ratio, [SCF/STB].")] double GLR) {
       
        // Rate is passed first, matching the Pwh convention used throughout the class.
        return PilehvariChoke.Pressure(Ql, dChoke, GLR);
    }

    /// <summary>
    /// Choke diameter using Pilehvari (1980) correlation
    /// </summary>
    /// <param name="Pwh">Wellhead pressure [psi]</param>
    /// <param name="Ql">Liquid rate [bbl/d]</param>
    /// <param name="GLR">Gas-liquid ratio [SCF/STB]</param>
    [ExcelUDF(
        UnicodeName = "PO.SF.CH.Pilehvari.Size",
        Description = "Choke diameter using Pilehvari (1980) critical flow correlation, [in].")]
    public static double PilehvariSize(
        [ExcelUDFParameter(UnicodeName = "Pwh", Description = "Wellhead pressure, [psi].")] double Pwh,
        [ExcelUDFParameter(UnicodeName = "Ql", Description = "Liquid rate, [bbl/d].")] double Ql,
        [ExcelUDFParameter(UnicodeName = "GLR", Description = "Gas-liquid ratio, [SCF/STB].")] double GLR) {
       
        // Pressure is passed before rate, matching the Size convention used throughout the class.
        return PilehvariChoke.Size(Pwh, Ql, GLR);
    }
}
