/*
 * Exposes Excel worksheet functions that return the wellbore pressure drop, in psi, of a vertical
 * well, with one function per boundary case. Each function packs its cell arguments into Fluid,
 * Well and Reservoir objects and adds a boundary object in every case but PwVW. It then builds a
 * fresh PtaModel and hands it to CalculatePressureDrop. That helper reads prod_data by its shape:
 * a single cell is a constant rate, and a range of two or more columns is a rate history, checked
 * row by row and passed on as time/rate pairs. No static state is kept, so calls don't affect one
 * another.
 */
using System;
using Mimebex.Excel.Functions.Core;
using Mimebex.Engineering.PTA.Models;
using Mimebex.Engineering.PTA.Boundaries;

namespace Mimebex.PO.Module.Udf.Category.PTA;

/// <summary>
/// The public methods differ only in the boundary object they add and the L, L1 or L2 arguments
/// they take; all of them share the prod_data handling.
/// </summary>
public static class PwModelsFunctions
{
    /// <summary>
    /// Turns the prod_data range into the input that a PtaModel.PressureDrop overload takes and
    /// returns that overload's result; it throws ArgumentException, with a message naming the bad
    /// shape or row, for any range it won't accept.
    /// </summary>
    private static double CalculatePressureDrop(PtaModel pta, double time, double[,] prodData)
    {
        // GetLength(0) counts rows and GetLength(1) counts columns, so a table of four rate steps
        // is 4 by 2.
        var numRows = prodData.GetLength(0);
        var numCols = prodData.GetLength(1);

        // Only a 1 by 1 range is a constant rate. A 1 by 2 range is not: it falls through to the
        // table path as a one-step history.
        if (numRows == 1 && numCols == 1)
        {
            // Constant rate
            return pta.PressureDrop(time, prodData[0, 0]);
        }

        // Catches a history laid out across columns instead of down rows. For example, a 2 by 5
        // range with times in row 1 and rates in row 2 would otherwise be read as two steps taken
        // from its first two columns. A 2 by 2 range can't be told apart this way and is always
        // read as rows.
        if (numRows == 2 && numCols > 2)
        {
            throw new ArgumentException(
                $"prod_data has 2 rows and {numCols} columns: it needs one row per rate step, with time in the first " +
                "column and flow rate in the second. Transpose it.");
        }

        // Any range with two or more columns lands here; only the first two columns are read, so
        // extra columns to the right are ignored.
        if (numCols >= 2)
        {
            // Rate history - each row is [time, rate], applied from that time until the next entry. A zero-cleared row
            // is the empty space Excel hands over after the last entry, so it isn't a step - it's the end of the range.
            var numSteps = numRows;
            // Trims trailing rows whose time and rate are both exactly 0, but never below one row.
            // E.g. rows [0, 100], [24, 50], [0, 0], [0, 0] give numSteps 4, then 3, then 2,
            // leaving the two real steps. A row like [48, 0] stays, since its time isn't 0. A [0,
            // 0] row in the middle isn't trimmed and fails the rising-time check. Trimming before
            // the checks keeps trailing empty rows from failing that rule.
            while (numSteps > 1 && prodData[numSteps - 1, 0] == 0 && prodData[numSteps - 1, 1] == 0)
            {
                numSteps--;
            }

            // Sized to the trimmed count, so the model never sees the trailing empty rows.
            var prodHistory = new Tuple<double, double>[numSteps];
            for (var i = 0; i < numSteps; i++)
            {
                // Rows are checked top to bottom, each against the one before, so the first bad
                // row found is the one reported.
                var time1 = prodData[i, 0];
                double q = prodData[i, 1];

                // NaN has to be caught first: every comparison with NaN is false, so a NaN time
                // would pass both the negative and the rising-time checks below.
                if (double.IsNaN(time1) || double.IsNaN(q))
                {
                    throw new ArgumentException($"prod_data row {i + 1} is not a number.");
                }

                // A time of +infinity would pass the checks below as well. Row numbers in these
                // messages are 1-based (i + 1), counting from the top of the range.
                if (double.IsInfinity(time1) || double.IsInfinity(q))
                {
                    throw new ArgumentException($"prod_data row {i + 1} is not a finite number.");
                }

                // Zero is allowed, so a history may start at 0 h; only the first row can be at 0,
                // because the rising check rejects any later one.
                if (time1 < 0)
                {
                    throw new ArgumentException(
                        $"prod_data row {i + 1} is at {time1} h: a time can't be negative. Each row is a time [h] and " +
                        "the flow rate from that time on.");
                }

                // Times must rise: a row out of place, or a blank or text cell that reads as 0, breaks the order.
                if (i > 0 && time1 <= prodData[i - 1, 0])
                {
                    // Times must rise strictly, so equal times fail too. E.g. rows at 0, 10, 10
                    // stop at row 3 with "row 3 is at 10 h, not after row 2's 10 h". The
                    // blank-cell hint is added only when the offending time is exactly 0.
                    throw new ArgumentException(
                        $"prod_data times must rise: row {i + 1} is at {time1} h, not after row {i}'s {prodData[i - 1, 0]} h." +
                        (time1 == 0 ? " (A blank or text cell, such as a header, reads as 0.)" : string.Empty));
                }

                // Item1 is the step's start time [h] and Item2 the rate [bbl/d] that holds from
                // then until the next row's time.
                prodHistory[i] = new Tuple<double, double>(time1, q);
            }

            // The array overload gets the whole history even when it holds one row, so a 1 by 2
            // range such as [5, 100] is passed as a one-step history starting at 5 h rather than
            // through the constant-rate call.
            return pta.PressureDrop(time, prodHistory);
        }

        // Reached by ranges with fewer than two columns other than a single cell, e.g. a 3 by 1
        // column of rates with no times.
        throw new ArgumentException("prod_data must be a single flow rate or a 2D time/flow-rate table");
    }

    /// <summary>
    /// These UnicodeName strings equal the Pw constants in PtaFunctionNames but are written out in
    /// full. A parameter's UnicodeName can differ from its C# name, as K does for k.
    /// </summary>
    [ExcelUDF(
        UnicodeName = "PO.PTA.Pw.VW",
        Description = "Calculates wellbore pressure drop for vertical well in infinite homogeneous reservoir, [psi].")]
    public static double PwVW(
        [ExcelUDFParameter(
            UnicodeName = "time",
            Description = "Elapsed time, [h].")] double time,
        [ExcelUDFParameter(
             UnicodeName = "prod_data",
             Description = "Flow rate at surface, [bbl/d], or a rate history with one row per step: time [h] in the first column, rising, and flow rate [bbl/d] from that time on in the second. The well is shut in before the first time.")] double[,] prodData,
        [ExcelUDFParameter(
             UnicodeName = "B",
             Description = "Formation volume factor, [bbl/STB].")] double B,
        [ExcelUDFParameter(
             UnicodeName = "Ul",
             Description = "Viscosity, [cP].")] double Ul,
        [ExcelUDFParameter(
             UnicodeName = "C",
             Description = "Wellbore storage coefficient, [bbl/psi].")] double C,
        [ExcelUDFParameter(
             UnicodeName = "Rw",
             Description = "Wellbore radius, [ft].")] double Rw,
        [ExcelUDFParameter(
             UnicodeName = "S",
             Description = "Skin factor, [dimensionless].")] double S,
        [ExcelUDFParameter(
             UnicodeName = "Ct",
             Description = "Total compressibility, [1/psi].")] double Ct,
        [ExcelUDFParameter(
             UnicodeName = "porosity",
             Description = "Porosity, [fraction].")] double porosity,
        [ExcelUDFParameter(
             UnicodeName = "h",
             Description = "Net pay thickness, [ft].")] double h,
        [ExcelUDFParameter(
             UnicodeName = "K",
             Description = "Permeability, [mD].")] double k)
    {
        // Builds the model with no boundary object, using the three-argument constructor; S is
        // stored as the well's SkinFactor and k as the reservoir's K.
        var pta = new PtaModel(new Fluid() { B = B, Ul = Ul },
            new Well() { C = C, Rw = Rw, SkinFactor = S },
            new Reservoir() { Ct = Ct, Porosity = porosity, H = h, K = k });

        // All the functions end in this same helper, so the prod_data rules are identical across
        // boundary cases.
        return CalculatePressureDrop(pta, time, prodData);
    }

    [ExcelUDF(
        UnicodeName = "PO.PTA.Pw.VW.LinSealF",
        Description =
            "Calculates wellbore pressure drop for vertical well in infinite homogeneous reservoir with linear sealing fault boundary, [psi].")]
    public static double PwVWLinSealF(
        [ExcelUDFParameter(
             UnicodeName = "time",
             Description = "Elapsed time, [h].")] double time,
        [ExcelUDFParameter(
             UnicodeName = "prod_data",
             Description = "Flow rate at surface, [bbl/d], or a rate history with one row per step: time [h] in the first column, rising, and flow rate [bbl/d] from that time on in the second. The well is shut in before the first time.")] double[,] prodData,
        [ExcelUDFParameter(
             UnicodeName = "B",
             Description = "Formation volume factor, [bbl/STB].")] double B,
        [ExcelUDFParameter(
             UnicodeName = "Ul",
             Description = "Viscosity, [cP].")] double Ul,
        [ExcelUDFParameter(
             UnicodeName = "C",
             Description = "Wellbore storage coefficient, [bbl/psi].")] double C,
        [ExcelUDFParameter(
             UnicodeName = "Rw",
             Description = "Wellbore radius, [ft].")] double Rw,
        [ExcelUDFParameter(
             UnicodeName = "S",
             Description = "Skin factor, [dimensionless].")] double S,
        [ExcelUDFParameter(
             UnicodeName = "Ct",
             Description = "Total compressibility, [1/psi].")] double Ct,
        [ExcelUDFParameter(
             UnicodeName = "porosity",
             Description = "Porosity, [fraction].")] double porosity,
        [ExcelUDFParameter(
             UnicodeName = "h",
             Description = "Net pay thickness, [ft].")] double h,
        [ExcelUDFParameter(
             UnicodeName = "K",
             Description = "Permeability, [mD].")] double k,
        [ExcelUDFParameter(
             UnicodeName = "L",
             Description = "Distance to boundary, [ft].")] double L)
    {
        // Same model as PwVW plus a LinearSealingFaultBoundary. Rw goes to both the Well and the
        // boundary, so the two share one wellbore radius, and L is the only argument PwVW lacks.
        var pta = new PtaModel(new Fluid() { B = B, Ul = Ul },
            new Well() { C = C, Rw = Rw, SkinFactor = S },
            new Reservoir() { Ct = Ct, Porosity = porosity, H = h, K = k },
            new LinearSealingFaultBoundary(Rw, L));

        return CalculatePressureDrop(pta, time, prodData);
    }

    [ExcelUDF(
        UnicodeName = "PO.PTA.Pw.VW.LinConP",
        Description =
            "Calculates wellbore pressure drop for vertical well in infinite homogeneous reservoir with linear constant pressure boundary, [psi].")]
    public static double PwVWLinConP(
        [ExcelUDFParameter(
             UnicodeName = "time",
             Description = "Elapsed time, [h].")] double time,
        [ExcelUDFParameter(
             UnicodeName = "prod_data",
             Description = "Flow rate at surface, [bbl/d], or a rate history with one row per step: time [h] in the first column, rising, and flow rate [bbl/d] from that time on in the second. The well is shut in before the first time.")] double[,] prodData,
        [ExcelUDFParameter(
             UnicodeName = "B",
             Description = "Formation volume factor, [bbl/STB].")] double B,
        [ExcelUDFParameter(
             UnicodeName = "Ul",
             Description = "Viscosity, [cP].")] double Ul,
        [ExcelUDFParameter(
             UnicodeName = "C",
             Description = "Wellbore storage coefficient, [bbl/psi].")] double C,
        [ExcelUDFParameter(
             UnicodeName = "Rw",
             Description = "Wellbore radius, [ft].")] double Rw,
        [ExcelUDFParameter(
             UnicodeName = "S",
             Description = "Skin factor, [dimensionless].")] double S,
        [ExcelUDFParameter(
             UnicodeName = "Ct",
             Description = "Total compressibility, [1/psi].")] double Ct,
        [ExcelUDFParameter(
             UnicodeName = "porosity",
             Description = "Porosity, [fraction].")] double porosity,
        [ExcelUDFParameter(
             UnicodeName = "h",
             Description = "Net pay thickness, [ft].")] double h,
        [ExcelUDFParameter(
             UnicodeName = "K",
             Description = "Permeability, [mD].")] double k,
        [ExcelUDFParameter(
             UnicodeName = "L",
             Description = "Distance to boundary, [ft].")] double L)
    {
        // Differs from PwVWLinSealF only in the boundary type, LinearConstantPressureBoundary,
        // which gets the same Rw and L.
        var pta = new PtaModel(new Fluid() { B = B, Ul = Ul },
            new Well() { C = C, Rw = Rw, SkinFactor = S },
            new Reservoir() { Ct = Ct, Porosity = porosity, H = h, K = k },
            new LinearConstantPressureBoundary(Rw, L));

        return CalculatePressureDrop(pta, time, prodData);
    }

    [ExcelUDF(
        UnicodeName = "PO.PTA.Pw.VW.PerpSealF",
        Description =
            "Calculates wellbore pressure drop for vertical well in infinite homogeneous reservoir with perpendicular sealing faults boundary, [psi].")]
    public static double PwVWPerpSealF(
        [ExcelUDFParameter(
             UnicodeName = "time",
             Description = "Elapsed time, [h].")] double time,
        [ExcelUDFParameter(
             UnicodeName = "prod_data",
             Description = "Flow rate at surface, [bbl/d], or a rate history with one row per step: time [h] in the first column, rising, and flow rate [bbl/d] from that time on in the second. The well is shut in before the first time.")] double[,] prodData,
        [ExcelUDFParameter(
             UnicodeName = "B",
             Description = "Formation volume factor, [bbl/STB].")] double B,
        [ExcelUDFParameter(
             UnicodeName = "Ul",
             Description = "Viscosity, [cP].")] double Ul,
        [ExcelUDFParameter(
             UnicodeName = "C",
             Description = "Wellbore storage coefficient, [bbl/psi].")] double C,
        [ExcelUDFParameter(
             UnicodeName = "Rw",
             Description = "Wellbore radius, [ft].")] double Rw,
        [ExcelUDFParameter(
             UnicodeName = "S",
             Description = "Skin factor, [dimensionless].")] double S,
        [ExcelUDFParameter(
             UnicodeName = "Ct",
             Description = "Total compressibility, [1/psi].")] double Ct,
        [ExcelUDFParameter(
             UnicodeName = "porosity",
             Description = "Porosity, [fraction].")] double porosity,
        [ExcelUDFParameter(
             UnicodeName = "h",
             Description = "Net pay thickness, [ft].")] double h,
        [ExcelUDFParameter(
             UnicodeName = "K",
             Description = "Permeability, [mD].")] double k,
        [ExcelUDFParameter(
             UnicodeName = "L1",
             Description = "Distance to boundary 1, [ft].")] double L1,
        [ExcelUDFParameter(
             UnicodeName = "L2",
             Description = "Distance to boundary 2, [ft].")] double L2)
    {
        // L1 and L2 go to the boundary in argument order after Rw; as in the single-boundary
        // forms, each call builds a new model and boundary from the cell values.
        var pta = new PtaModel(new Fluid() { B = B, Ul = Ul },
            new Well() { C = C, Rw = Rw, SkinFactor = S },
            new Reservoir() { Ct = Ct, Porosity = porosity, H = h, K = k },
            new PerpendicularSealingFaultsBoundary(Rw, L1, L2));

        return CalculatePressureDrop(pta, time, prodData);
    }

    [ExcelUDF(
        UnicodeName = "PO.PTA.Pw.VW.PerpConP",
        Description =
            "Calculates wellbore pressure drop for vertical well in infinite homogeneous reservoir with perpendicular constant pressures boundary, [psi].")]
    public static double PwVWPerpConP(
        [ExcelUDFParameter(
             UnicodeName = "time",
             Description = "Elapsed time, [h].")] double time,
        [ExcelUDFParameter(
             UnicodeName = "prod_data",
             Description = "Flow rate at surface, [bbl/d], or a rate history with one row per step: time [h] in the first column, rising, and flow rate [bbl/d] from that time on in the second. The well is shut in before the first time.")] double[,] prodData,
        [ExcelUDFParameter(
             UnicodeName = "B",
             Description = "Formation volume factor, [bbl/STB].")] double B,
        [ExcelUDFParameter(
             UnicodeName = "Ul",
             Description = "Viscosity, [cP].")] double Ul,
        [ExcelUDFParameter(
             UnicodeName = "C",
             Description = "Wellbore storage coefficient, [bbl/psi].")] double C,
        [ExcelUDFParameter(
             UnicodeName = "Rw",
             Description = "Wellbore radius, [ft].")] double Rw,
        [ExcelUDFParameter(
             UnicodeName = "S",
             Description = "Skin factor, [dimensionless].")] double S,
        [ExcelUDFParameter(
             UnicodeName = "Ct",
             Description = "Total compressibility, [1/psi].")] double Ct,
        [ExcelUDFParameter(
             UnicodeName = "porosity",
             Description = "Porosity, [fraction].")] double porosity,
        [ExcelUDFParameter(
             UnicodeName = "h",
             Description = "Net pay thickness, [ft].")] double h,
        [ExcelUDFParameter(
             UnicodeName = "K",
             Description = "Permeability, [mD].")] double k,
        [ExcelUDFParameter(
             UnicodeName = "L1",
             Description = "Distance to boundary 1, [ft].")] double L1,
        [ExcelUDFParameter(
             UnicodeName = "L2",
             Description = "Distance to boundary 2, [ft].")] double L2)
    {
        // Same arguments as PwVWPerpSealF, with PerpendicularConstantPressuresBoundary in place of
        // the sealing-faults boundary.
        var pta = new PtaModel(new Fluid() { B = B, Ul = Ul },
            new Well() { C = C, Rw = Rw, SkinFactor = S },
            new Reservoir() { Ct = Ct, Porosity = porosity, H = h, K = k },
            new PerpendicularConstantPressuresBoundary(Rw, L1, L2));

        return CalculatePressureDrop(pta, time, prodData);
    }

    [ExcelUDF(
        UnicodeName = "PO.PTA.Pw.VW.PerpMix",
        Description =
            "Calculates wellbore pressure drop for vertical well in infinite homogeneous reservoir with perpendicular mixed boundaries (boundary 1 - fault, boundary 2 - constant pressure), [psi].")]
    public static double PwVWPerpMix(
        [ExcelUDFParameter(
             UnicodeName = "time",
             Description = "Elapsed time, [h].")] double time,
        [ExcelUDFParameter(
             UnicodeName = "prod_data",
             Description = "Flow rate at surface, [bbl/d], or a rate history with one row per step: time [h] in the first column, rising, and flow rate [bbl/d] from that time on in the second. The well is shut in before the first time.")] double[,] prodData,
        [ExcelUDFParameter(
             UnicodeName = "B",
             Description = "Formation volume factor, [bbl/STB].")] double B,
        [ExcelUDFParameter(
             UnicodeName = "Ul",
             Description = "Viscosity, [cP].")] double Ul,
        [ExcelUDFParameter(
             UnicodeName = "C",
             Description = "Wellbore storage coefficient, [bbl/psi].")] double C,
        [ExcelUDFParameter(
             UnicodeName = "Rw",
             Description = "Wellbore radius, [ft].")] double Rw,
        [ExcelUDFParameter(
             UnicodeName = "S",
             Description = "Skin factor, [dimensionless].")] double S,
        [ExcelUDFParameter(
             UnicodeName = "Ct",
             Description = "Total compressibility, [1/psi].")] double Ct,
        [ExcelUDFParameter(
             UnicodeName = "porosity",
             Description = "Porosity, [fraction].")] double porosity,
        [ExcelUDFParameter(
             UnicodeName = "h",
             Description = "Net pay thickness, [ft].")] double h,
        [ExcelUDFParameter(
             UnicodeName = "K",
             Description = "Permeability, [mD].")] double k,
        [ExcelUDFParameter(
             UnicodeName = "L1",
             Description = "Distance to boundary 1, [ft].")] double L1,
        [ExcelUDFParameter(
             UnicodeName = "L2",
             Description = "Distance to boundary 2, [ft].")] double L2)
    {
        // The order of L1 and L2 matters here. Per the function's description, boundary 1 is the
        // fault and boundary 2 the constant-pressure one, so swapping the two cells swaps which
        // distance each boundary gets.
        var pta = new PtaModel(new Fluid() { B = B, Ul = Ul },
            new Well() { C = C, Rw = Rw, SkinFactor = S },
            new Reservoir() { Ct = Ct, Porosity = porosity, H = h, K = k },
            new PerpendicularMixedBoundaries(Rw, L1, L2));

        return CalculatePressureDrop(pta, time, prodData);
    }
}
