/*
 * Exposes component data to Excel. Three functions return a four-cell row of Tc, Pc, omega and Mw:
 * from the component database by name, from the Katz-Firoozabadi table by carbon number, or from a
 * correlation applied to a cut's Mw and specific gravity. That row order matches the columns
 * ArrayHelpers.ParsePropsArray reads, so spilled rows can be stacked into the props range the EoS
 * functions take. Two more functions list or test database names, and MixtureMw turns a props
 * range and mole fractions into a mixture molecular weight.
 */
using System;
using System.Linq;
using Mimebex.Engineering.Thermodynamics.Abstractions;
using Mimebex.Engineering.Thermodynamics.Characterization;
using Mimebex.Engineering.Thermodynamics.Models;
using Mimebex.Excel.Functions.Core;

namespace Mimebex.PO.Module.Udf.Category.EoS;

/// <summary>
/// Excel functions for querying component and characterization data.
/// </summary>
public static class ComponentFunctions
{
    /// <summary>
    /// A constant so that it can serve as the compile-time default of PseudoProps' method
    /// parameter.
    /// </summary>
    private const string RiaziDaubertMethod = "RiaziDaubert";
    [ExcelUDF(
        UnicodeName = "PO.EoS.Component.Props",
        Spill = SpillOrientation.Horizontal,
        Description = "Returns component properties (Tc, Pc, omega, Mw) as a row array from the database. Spills horizontally into 4 cells.")]
    public static double[] ComponentProps(
        [ExcelUDFParameter(UnicodeName = "name", Description = "Component name or alias (e.g., 'methane', 'C1', 'CO2').")] string name)
    {
        var component = ComponentDatabase.Get(name);
        // Order must stay Tc, Pc, omega, Mw to match the props column layout read by
        // ParsePropsArray.
        return new[] { component.Tc, component.Pc, component.Omega, component.Mw };
    }

    [ExcelUDF(
        UnicodeName = "PO.EoS.SCN.Props",
        Spill = SpillOrientation.Horizontal,
        Description = "Returns Katz-Firoozabadi SCN properties (Tc, Pc, omega, Mw) as a row array. Carbon number range: 6-45.")]
    public static double[] ScnProps(
        [ExcelUDFParameter(UnicodeName = "CN", Description = "Single carbon number (6-45).")] double carbonNumber)
    {
        // The cast truncates toward zero, so a CN of 6.9 looks up carbon number 6.
        var component = KatzFiroozabadiTable.Get((int)carbonNumber);
        return new[] { component.Tc, component.Pc, component.Omega, component.Mw };
    }

    [ExcelUDF(
        UnicodeName = "PO.EoS.Pseudo.Props",
        Spill = SpillOrientation.Horizontal,
        Description = "Returns pseudo-component Tc [K], Pc [Pa], omega and Mw [kg/mol] of a " +
            "petroleum cut from its Mw [g/mol] and specific gravity by Riazi-Daubert (1987), " +
            "Kesler-Lee (1976) or Twu (1984), as a row of 4 cells in the layout of " +
            "PO.EoS.Component.Props.")]
    public static double[] PseudoProps(
        [ExcelUDFParameter(UnicodeName = "Mw", Description = "Molecular weight of the cut, [g/mol].")]
        double Mw,
        [ExcelUDFParameter(UnicodeName = "SG", Description = "Specific gravity of the cut at 60 degF (water = 1), [dimensionless].")]
        double sg,
        [ExcelUDFParameter(UnicodeName = "method", Description = "Optional. Correlation: 'RiaziDaubert', 'KeslerLee' or 'Twu'. Omitted: 'RiaziDaubert'.")]
        string method = RiaziDaubertMethod)
    {
        // double.IsFinite rejects NaN and both infinities, and the second test rejects zero and
        // negatives, so for example Mw = 0 throws here before any correlation runs.
        if (!double.IsFinite(Mw) || Mw <= 0)
            throw new System.ArgumentException($"Mw must be a positive molecular weight in g/mol; got {Mw}.", nameof(Mw));
        if (!double.IsFinite(sg) || sg <= 0)
            throw new System.ArgumentException($"SG must be a positive specific gravity; got {sg}.", nameof(sg));

        // The cut is always named "pseudo"; only the four returned numbers reach the sheet.
        var component = Characterization(method).Characterize("pseudo", Mw, sg);
        // Same row layout as ComponentProps, so a pseudo-component row can sit in a props range
        // next to database rows.
        return new[] { component.Tc, component.Pc, component.Omega, component.Mw };
    }

    /// <summary>
    /// Input is upper-cased and stripped of hyphens and spaces before matching, so 'Kesler-Lee' and
    /// 'kesler lee' both become KESLERLEE. Null or an empty string falls back to Riazi-Daubert. A
    /// new correlation object is built on every call.
    /// </summary>
    private static ICharacterization Characterization(string method) =>
        (method ?? "").ToUpperInvariant().Replace("-", "").Replace(" ", "") switch
        {
            "" or "RIAZIDAUBERT" => new RiaziDaubert(),
            "KESLERLEE" => new KeslerLee(),
            "TWU" => new Twu(),
            _ => throw new System.ArgumentException($"Unknown characterization method '{method}'. Use 'RiaziDaubert', 'KeslerLee' or 'Twu'.", nameof(method)),
        };

    [ExcelUDF(
        UnicodeName = "PO.EoS.Component.List",
        Description = "Returns the names of all components in the database as a column in the database's order, starting with methane.")]
    public static string[] ComponentList()
    {
        return ComponentDatabase.ListComponents().ToArray();
    }

    [ExcelUDF(
        UnicodeName = "PO.EoS.Component.Exists",
        Description = "Checks if a component exists in the database. Returns TRUE or FALSE.")]
    public static bool ComponentExists(
        [ExcelUDFParameter(UnicodeName = "name", Description = "Component name or alias to check.")] string name)
    {
        return ComponentDatabase.Contains(name);
    }

    [ExcelUDF(
        UnicodeName = "PO.EoS.Mixture.Mw",
        Description = "Calculates mixture molecular weight from mole fractions and property table, [kg/mol].")]
    public static double MixtureMw(
        [ExcelUDFParameter(UnicodeName = "zi", Description = "Mole fractions (N×1 range, must sum to 1.0).")]
        double[] z,
        [ExcelUDFParameter(UnicodeName = "props", Description = "Component properties (N×4 range: Tc, Pc, omega, Mw).")]
        double[,] props)
    {
        var components = ArrayHelpers.ParsePropsArray(props);
        // Props are parsed first, so a range with fewer than 4 columns fails before this count
        // check.
        if (z.Length != components.Length)
            throw new ArgumentException($"Number of mole fractions ({z.Length}) must match number of components ({components.Length}).");

        var mw = 0.0;
        // Fractions are used as given, not normalized. For z = {0.5, 0.5} and Mw = {0.016, 0.044}
        // the sum is 0.008 + 0.022 = 0.030.
        for (var j = 0; j < components.Length; j++)
            mw += z[j] * components[j].Mw;
        return mw;
    }
}
