/*
 * Excel worksheet functions that trace the vapour-liquid phase envelope of a mixture with the
 * Peng-Robinson or SRK cubic equation of state and return one curve or one scalar from it. Both
 * entry points follow one path: they parse the props and kij ranges, build a mixture and an
 * equation of state, and trace a PhaseEnvelope with a KaysCriticalPointSolver at a denser point
 * count than requested. FormatResampled then takes over. For a bubble or dew output, Branch closes
 * that curve at the critical point and ResampleCurve re-spaces it by normalised arc length with
 * cubic splines. FormatEnvelopeOutput then picks the column or scalar named by output.
 */
using System;
using System.Linq;
using Mimebex.Engineering.Thermodynamics.Abstractions;
using Mimebex.Engineering.Thermodynamics.Envelopes;
using Mimebex.Engineering.Thermodynamics.Envelopes.CriticalPoint;
using Mimebex.Engineering.Thermodynamics.Eos.Builders;
using Mimebex.Engineering.Thermodynamics.Models;
using Mimebex.Excel.Functions.Core;
using Mimebex.Numerics;
using Mimebex.Numerics.Interpolation;
using Mimebex.XllExpress.Aspects;

namespace Mimebex.PO.Module.Udf.Category.EoS;

public static class EnvelopeFunctions
{
    [ExcelUDF(UnicodeName = "PO.EoS.Envelope.PR",
        Description = "Phase envelope using Peng-Robinson EoS. Output: 'bubble_T', 'bubble_P', 'dew_T', 'dew_P' (each a column of nPoints values ending at the critical point where one is found), or 'cricondenbar_P/T', 'cricondentherm_P/T', 'critical_P/T' (scalars).")]
    public static object EnvelopePR(
        [ExcelUDFParameter(UnicodeName = "zi", Description = "Mole fractions (N×1 range, must sum to 1.0).")] double[] z,
        [ExcelUDFParameter(UnicodeName = "props", Description = "Component properties (N×4 range: Tc, Pc, omega, Mw).")] double[,] props,
        [ExcelUDFParameter(UnicodeName = "output", Description = "'bubble_T', 'bubble_P', 'dew_T', 'dew_P', 'cricondenbar_P', 'cricondenbar_T', 'cricondentherm_P', 'cricondentherm_T', 'critical_P', 'critical_T'.")] string output,
        [ExcelUDFParameter(UnicodeName = "kij", Description = "Binary interaction parameter matrix (N×N). Omit in formula for default zeros.")] double[,] kij,
        [ExcelUDFParameter(UnicodeName = "nPoints", Description = "Number of points per curve, 3 or more; with fewer, each curve comes back as traced, at its own length.")] double nPoints)
    {
        // ParseKijMatrix is given the component count taken from props, so props has to be parsed
        // first.
        var components = ArrayHelpers.ParsePropsArray(props);
        var kij2 = ArrayHelpers.ParseKijMatrix(kij, components.Length);
        var mixture = Mixture.FromFractions(components, z);
        var eos = CubicEoSBuilder.PengRobinson(components, kij2);

        var solver = new KaysCriticalPointSolver();
        // The trace uses twice the requested points, but never fewer than 100, so the resampling
        // has a denser curve to interpolate from. For example, nPoints 20 traces 100 points and
        // nPoints 80 traces 160. The cast truncates, so 20.9 counts as 20, and a zero or negative
        // nPoints still traces 100.
        var envelope = new PhaseEnvelope(eos, mixture, solver) { NumberOfPoints = Math.Max((int)nPoints * 2, 100) };
        var result = envelope.Calculate();
        // The same truncated count sets the length of a resampled bubble or dew column. With a
        // count of 2 or fewer, ResampleCurve returns the closed trace at its own length.
        return FormatResampled(result, (int)nPoints, output);
    }

    [ExcelUDF(UnicodeName = "PO.EoS.Envelope.SRK",
        Description = "Phase envelope using SRK EoS. Output: 'bubble_T', 'bubble_P', 'dew_T', 'dew_P' (each a column of nPoints values ending at the critical point where one is found), or 'cricondenbar_P/T', 'cricondentherm_P/T', 'critical_P/T' (scalars).")]
    public static object EnvelopeSRK(
        [ExcelUDFParameter(UnicodeName = "zi", Description = "Mole fractions (N×1 range, must sum to 1.0).")] double[] z,
        [ExcelUDFParameter(UnicodeName = "props", Description = "Component properties (N×4 range: Tc, Pc, omega, Mw).")] double[,] props,
        [ExcelUDFParameter(UnicodeName = "output", Description = "'bubble_T', 'bubble_P', 'dew_T', 'dew_P', 'cricondenbar_P', 'cricondenbar_T', 'cricondentherm_P', 'cricondentherm_T', 'critical_P', 'critical_T'.")] string output,
        [ExcelUDFParameter(UnicodeName = "kij", Description = "Binary interaction parameter matrix (N×N). Omit in formula for default zeros.")] double[,] kij,
        [ExcelUDFParameter(UnicodeName = "nPoints", Description = "Number of points per curve, 3 or more; with fewer, each curve comes back as traced, at its own length.")] double nPoints)
    {
        var components = ArrayHelpers.ParsePropsArray(props);
        var kij2 = ArrayHelpers.ParseKijMatrix(kij, components.Length);
        var mixture = Mixture.FromFractions(components, z);
        // This builder call is the only line that differs from EnvelopePR; the tracing and
        // formatting are the same.
        var eos = CubicEoSBuilder.SRK(components, kij2);

        var solver = new KaysCriticalPointSolver();
        var envelope = new PhaseEnvelope(eos, mixture, solver) { NumberOfPoints = Math.Max((int)nPoints * 2, 100) };
        var result = envelope.Calculate();
        return FormatResampled(result, (int)nPoints, output);
    }

    private static object FormatResampled(PhaseEnvelopeResult result, int points, string output)
    {
        // Only the requested branch is closed at the critical point and resampled. A branch
        // that cannot be traced, or that resamples to values that are not numbers, throws a
        // catchable error, so an IFERROR returns cleanly.
        var key = output.ToUpperInvariant().Replace(" ", "");
        // The four curves start as the raw traces, so the branch that was not requested, and every
        // scalar output, passes through unchanged.
        var bt = result.BubbleT;
        var bp = result.BubbleP;
        var dt = result.DewT;
        var dp = result.DewP;

        // Keys other than the eight bubble and dew spellings leave all four curves raw. Unknown
        // keys are rejected later by FormatEnvelopeOutput, which normalises output in the same
        // way.
        switch (key)
        {
            // A T request and a P request both resample the pair together, so the returned column
            // matches point by point the other quantity resampled at the same nPoints.
            case "BUBBLE_T" or "BUBBLET" or "BUBBLE_P" or "BUBBLEP":
                (bt, bp) = Branch("bubble", "dew", result.BubbleT, result.BubbleP, result, points);
                break;
            case "DEW_T" or "DEWT" or "DEW_P" or "DEWP":
                (dt, dp) = Branch("dew", "bubble", result.DewT, result.DewP, result, points);
                break;
        }

        // A new result carries the replaced branch, with the other branch and the six scalar
        // values copied across, so FormatEnvelopeOutput can select from it as it would from an
        // unprocessed result.
        return FormatEnvelopeOutput(new PhaseEnvelopeResult(
            bt, bp, dt, dp,
            result.CricondenbarT, result.CricondenbarP,
            result.CricondenthermT, result.CricondenthermP,
            result.CriticalT, result.CriticalP), output);
    }

    /// <summary>
    /// Turns one raw branch into its returned form: it rejects a trace of fewer than two points,
    /// closes the curve at the critical point, resamples it and rejects any non-finite value. The
    /// branch and other arguments only name the curves in the error messages.
    /// </summary>
    private static (double[] t, double[] p) Branch(string branch, string other, double[] rawT, double[] rawP, PhaseEnvelopeResult result, int points)
    {
        // The noun agrees with the count: a trace of 0 gives "0 points" and a trace of 1 gives "1
        // point".
        if (rawT.Length < 2) throw new ArgumentException($"The {branch} branch of the phase envelope could not be traced for this composition (the trace found {rawT.Length} point{(rawT.Length == 1 ? "" : "s")}). The {other} branch, cricondenbar and cricondentherm may still be available.");
        var (curveT, curveP) = CloseCurveAtCritical(rawT, rawP, result.CriticalT, result.CriticalP);
        var (t, p) = ResampleCurve(curveT, curveP, points);
        // double.IsFinite is false for NaN and for both infinities, so any of them anywhere in
        // either column triggers the error.
        if (!t.All(double.IsFinite) || !p.All(double.IsFinite))
            throw new ArgumentException($"The {branch} branch of the phase envelope came back with values that are not numbers for this " +
                $"composition (the trace found {rawT.Length} points). The {other} branch, cricondenbar and cricondentherm may still be available.");
        return (t, p);
    }

    // Close the open end of a curve at its critical point, when one was found: the critical
    // point is appended unless the curve's last point already sits essentially there
    // (within 0.5 K and 0.5% of the critical pressure).
    private static (double[] rawT, double[] rawP) CloseCurveAtCritical(double[] rawT, double[] rawP, double critT, double critP)
    {
        // !(critP > 0.0) is also true when critP is NaN. A missing, zero or negative critical
        // pressure, or a non-finite critical temperature, therefore leaves the curve open.
        if (rawT.Length == 0 || !(critP > 0.0) || !double.IsFinite(critT))
            return (rawT, rawP);
        // Example: with critT 250 K and critP 5,000,000 Pa, a last point at 249.7 K and 4,980,000
        // Pa is off by 0.3 K and 20,000 Pa. Both are under the limits of 0.5 K and 25,000 Pa, so
        // nothing is appended.
        if (Math.Abs(rawT[^1] - critT) < 0.5 && Math.Abs(rawP[^1] - critP) < critP * 0.005)
            return (rawT, rawP);
        // The point is appended into new arrays one element longer, so the input arrays are left
        // as they were.
        var t = new double[rawT.Length + 1];
        var p = new double[rawP.Length + 1];
        Array.Copy(rawT, t, rawT.Length);
        Array.Copy(rawP, p, rawP.Length);
        t[^1] = critT;
        p[^1] = critP;
        return (t, p);
    }

    /// <summary>
    /// Scalar outputs are returned as plain doubles and curve outputs as columns built by
    /// ExcelSpillArray.ToColumnArray. The bare names CRICONDENBAR and CRICONDENTHERM map to the
    /// pressure and the temperature respectively.
    /// </summary>
    private static object FormatEnvelopeOutput(PhaseEnvelopeResult result, string output)
    {
        // Accept any case, spaces, and underscore/no-underscore variants.
        return output.ToUpperInvariant().Replace(" ", "") switch
        {
            "BUBBLE_T" or "BUBBLET" => ExcelSpillArray.ToColumnArray(result.BubbleT),
            "BUBBLE_P" or "BUBBLEP" => ExcelSpillArray.ToColumnArray(result.BubbleP),
            "DEW_T" or "DEWT" => ExcelSpillArray.ToColumnArray(result.DewT),
            "DEW_P" or "DEWP" => ExcelSpillArray.ToColumnArray(result.DewP),
            "CRICONDENBAR_P" or "CRICONDENBAR" => result.CricondenbarP,
            "CRICONDENBAR_T" => result.CricondenbarT,
            "CRICONDENTHERM" or "CRICONDENTHERM_T" => result.CricondenthermT,
            "CRICONDENTHERM_P" => result.CricondenthermP,
            "CRITICAL_P" => result.CriticalP,
            "CRITICAL_T" => result.CriticalT,
            _ => throw new ArgumentException($"Unknown output '{output}'. Use 'bubble_T', 'bubble_P', 'dew_T', 'dew_P', 'cricondenbar_P', 'cricondenbar_T', 'cricondentherm_P', 'cricondentherm_T', 'critical_P', or 'critical_T'.")
        };
    }

    /// <summary>
    /// Re-samples a traced phase-envelope curve at <paramref name="nPoints"/> points evenly
    /// spaced by arc length in the normalised (T, P) plane. A curve of two points or fewer, or
    /// <paramref name="nPoints"/> of two or fewer, comes back as it is.
    /// </summary>
    private static (double[] heatT, double[] heatP) ResampleCurve(double[] rawT, double[] rawP, int nPoints)
    {
        // Drop consecutive duplicate points, so that the arc-length parameter of the
        // resampling splines is strictly increasing.
        var keep = Enumerable.Range(0, rawT.Length).Where(i => i == 0 || rawT[i] != rawT[i - 1] || rawP[i] != rawP[i - 1]).ToArray();
        // New arrays are built only when something was dropped. Only neighbours are compared: T
        // 300, 300, 310 with P 1, 1, 2 keeps indices 0 and 2, while a point that repeats further
        // along the curve is kept.
        if (keep.Length < rawT.Length)
        {
            var keptT = keep.Select(i => rawT[i]).ToArray();
            var keptP = keep.Select(i => rawP[i]).ToArray();
            rawP = keptP;
            rawT = keptT;
        }

        // Too few points to resample: the curve comes back as it is.
        if (rawT.Length <= 2 || nPoints <= 2)
            return (rawT, rawP);

        // Temperature and pressure are each normalised by their range on the curve, so that
        // both axes weigh equally in the arc length.
        var minT = rawT.Min();
        var maxT = rawT.Max();
        var minP = rawP.Min();
        var maxP = rawP.Max();

        var rangeT = maxT - minT;
        var rangeP = maxP - minP;
        // A flat axis, such as a curve at one constant temperature, would otherwise divide by
        // zero. With a range of 1 its steps are zero, and the arc length runs on the other axis
        // alone.
        if (rangeT == 0) rangeT = 1;
        if (rangeP == 0) rangeP = 1;

        // Cumulative arc length on the normalised trace.
        var s = new double[rawT.Length];
        // s[0] stays 0, and each later entry adds the straight-line step in normalised units;
        // steps of 0.3 and 0.4 give 0.5. Because neighbours differ after deduplication, s rises
        // strictly from 0 to its last value.
        for (var i = 1; i < rawT.Length; i++)
        {
            var dt = (rawT[i] - rawT[i - 1]) / rangeT;
            var dp = (rawP[i] - rawP[i - 1]) / rangeP;
            s[i] = s[i - 1] + Math.Sqrt(dt * dt + dp * dp);
        }

        // Both splines share the arc-length knots s, so a single value of s gives a matching
        // temperature and pressure.
        var splineT = CubicSpline.Create(s, rawT);
        var splineP = CubicSpline.Create(s, rawP);

        var heatT = new double[nPoints];
        var heatP = new double[nPoints];
        var sTotal = s[^1];

        for (var k = 0; k < nPoints; k++)
        {
            // sK runs evenly from 0 to sTotal. With nPoints 5 and sTotal 2 it takes 0, 0.5, 1, 1.5
            // and 2, so the first and last samples fall at the trace's end knots, including a
            // critical point appended by CloseCurveAtCritical.
            var sK = (sTotal * k) / (nPoints - 1);
            heatT[k] = splineT.Interpolate(sK);
            heatP[k] = splineP.Interpolate(sK);
        }

        return (heatT, heatP);
    }
}
