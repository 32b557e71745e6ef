using System;
using Mimebex.Engineering.Thermodynamics.Models;

namespace Mimebex.PO.Module.Udf.Category.EoS;

/// <summary>
/// Helpers for converting Excel array inputs to internal types.
/// </summary>
internal static class ArrayHelpers
{
    /// <summary>
    /// Creates components from a 2D property array (N×4: Tc, Pc, ω, Mw).
    /// </summary>
    public static Component[] ParsePropsArray(double[,] props)
    {
        // The row count sets the number of components, so an empty range gives an empty array.
        // Columns after the fourth are ignored.
        var nRows = props.GetLength(0);
        var nCols = props.GetLength(1);

        if (nCols < 4)
            throw new ArgumentException($"props must have at least 4 columns (Tc, Pc, omega, Mw), got {nCols}.");

        var components = new Component[nRows];
        for (var i = 0; i < nRows; i++)
        {
            // Names are one-based positional labels: row 0 becomes "C1". They are not looked up in
            // the component database.
            components[i] = new Component(
                name: $"C{i + 1}",
                tc: props[i, 0],
                pc: props[i, 1],
                omega: props[i, 2],
                mw: props[i, 3]);
        }
        return components;
    }

    /// <summary>
    /// Creates components from a name array and a 2D property array (N×4: Tc, Pc, ω, Mw).
    /// </summary>
    public static Component[] ParsePropsArrayWithNames(string[] names, double[,] props)
    {
        var nRows = props.GetLength(0);
        var nCols = props.GetLength(1);

        if (nCols < 4)
            throw new ArgumentException($"props must have at least 4 columns (Tc, Pc, omega, Mw), got {nCols}.");

        // The names are matched against the row count because each row yields exactly one
        // component.
        if (names.Length != nRows)
            throw new ArgumentException($"Number of names ({names.Length}) must match number of property rows ({nRows}).");

        var components = new Component[nRows];
        for (var i = 0; i < nRows; i++)
        {
            components[i] = new Component(
                name: names[i],
                tc: props[i, 0],
                pc: props[i, 1],
                omega: props[i, 2],
                mw: props[i, 3]);
        }
        return components;
    }

    /// <summary>
    /// Validates kij matrix dimensions and returns it.
    /// Accepts 1x1 (single cell, bound to ValueTargetName) as "not provided" — returns null.
    /// </summary>
    public static double[,]? ParseKijMatrix(double[,] kij, int expectedSize)
    {
        var rows = kij.GetLength(0);
        var cols = kij.GetLength(1);

        // 1x1 = ValueTargetName cell with empty kij; treat as not provided
        if (rows <= 1 && cols <= 1)
            return null;

        // A single-row or single-column range longer than one cell fails here. For a one-component
        // mixture, any 1x1 kij has already been returned as null above.
        if (rows != expectedSize || cols != expectedSize)
            throw new ArgumentException($"kij matrix must be {expectedSize}x{expectedSize} to match number of components.");

        return kij;
    }

    /// <summary>
    /// Validates phase string and returns Phase enum.
    /// </summary>
    public static Mimebex.Engineering.Thermodynamics.Eos.Phase ValidatePhase(string phase)
    {
        // A null phase becomes empty and reaches the throw. Matching ignores case, so "v" is
        // accepted, but full words such as "Vapor" are rejected.
        var normalized = (phase ?? "").ToUpperInvariant();
        return normalized switch
        {
            "V" => Mimebex.Engineering.Thermodynamics.Eos.Phase.Vapor,
            "L" => Mimebex.Engineering.Thermodynamics.Eos.Phase.Liquid,
            _ => throw new ArgumentException("Phase must be 'V' (vapor) or 'L' (liquid)."),
        };
    }
}
