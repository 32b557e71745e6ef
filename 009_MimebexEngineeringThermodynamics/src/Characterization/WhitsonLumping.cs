/*
 * Groups single-carbon-number components into multiple-carbon-number pseudo-components by
 * molar-mass range. NumberOfGroups picks a group count from the last carbon number, and
 * MolecularWeightBoundaries spaces the upper bounds geometrically. Lump then averages the
 * properties of each range's members by mole fraction, and GroupGravities averages specific
 * gravity over the same ranges. Both reject boundaries that look like g/mol when component molar
 * masses are kg/mol. Both also skip empty ranges in the same way, so their outputs line up.
 */
using System;
using System.Collections.Generic;
using Mimebex.Engineering.Thermodynamics.Models;

namespace Mimebex.Engineering.Thermodynamics.Characterization
{
    /// <summary>
    /// Whitson grouping of single carbon number fractions into multiple carbon number groups.
    /// </summary>
    public static class WhitsonLumping
    {
        private const double BoundaryUnitMismatchFactor = 10.0;

        public static int NumberOfGroups(int lastCarbonNumber)
        {
            if (lastCarbonNumber <= 7) return 1;
            // Example: a last carbon number of 20 gives 1 + 3.3·log10(13) ≈ 4.68, truncated to 4
            // groups; 8 gives log10(1) = 0 and one group.
            return Math.Max(1, (int)(1.0 + 3.3 * Math.Log10(lastCarbonNumber - 7)));
        }

        public static double[] MolecularWeightBoundaries(double MwC7, double MwNplus, int Ng)
        {
            ArgumentOutOfRangeException.ThrowIfLessThanOrEqual(Ng, 0);
            var boundaries = new double[Ng];
            double ratio = MwNplus / MwC7;
            for (int g = 0; g < Ng; g++)
                boundaries[g] = MwC7 * Math.Pow(ratio, (double)(g + 1) / Ng);
            return boundaries;
        }

        public static (Component[], double[]) Lump(Component[] components, double[] z, double[] mwBoundaries)
        {
            if (components.Length != z.Length)
                throw new ArgumentException("Components and mole fractions must have the same length.");
            RejectBoundaryUnitMismatch(components, mwBoundaries);

            int Ng = mwBoundaries.Length;
            var groups = new List<Component>();
            var zGroups = new List<double>();
            for (int g = 0; g < Ng; g++)
            {
                var (lower, upper) = GroupRange(mwBoundaries, g);
                double zSum = 0.0, TcSum = 0.0, PcSum = 0.0, omegaSum = 0.0, MwSum = 0.0, TbSum = 0.0, VcSum = 0.0;
                bool allTb = true, allVc = true;
                for (int i = 0; i < components.Length; i++)
                {
                    double Mw = components[i].Mw;
                    // Each range is open below and closed above, so a component sitting exactly on
                    // a boundary joins the lower group.
                    if (Mw > lower && Mw <= upper)
                    {
                        zSum += z[i];
                        TcSum += z[i] * components[i].Tc;
                        PcSum += z[i] * components[i].Pc;
                        omegaSum += z[i] * components[i].Omega;
                        MwSum += z[i] * components[i].Mw;
                        // A group gets a Tb or Vc only when every member has that value; one
                        // missing member leaves it null.
                        if (components[i].Tb.HasValue) TbSum += z[i] * components[i].Tb.Value;
                        else allTb = false;
                        if (components[i].Vc.HasValue) VcSum += z[i] * components[i].Vc.Value;
                        else allVc = false;
                    }
                }

                // Empty groups are left out without renumbering, so names follow the group index
                // and may skip, for example MCN1 then MCN3.
                if (zSum <= 0.0) continue;

                groups.Add(new Component($"MCN{g + 1}", TcSum / zSum, PcSum / zSum, omegaSum / zSum, MwSum / zSum,
                    Tb: allTb ? TbSum / zSum : null, Vc: allVc ? VcSum / zSum : null, Kind: ComponentKind.MCN));
                zGroups.Add(zSum);
            }

            return (groups.ToArray(), zGroups.ToArray());
        }

        internal static double[] GroupGravities(Component[] components, double[] z, double[] specificGravities, double[] mwBoundaries)
        {
            RejectBoundaryUnitMismatch(components, mwBoundaries);
            var gravities = new List<double>();
            for (int g = 0; g < mwBoundaries.Length; g++)
            {
                var (lower, upper) = GroupRange(mwBoundaries, g);
                double zSum = 0.0, massSum = 0.0, volumeSum = 0.0;
                for (int i = 0; i < components.Length; i++)
                {
                    double Mw = components[i].Mw;
                    if (Mw > lower && Mw <= upper)
                    {
                        zSum += z[i];
                        massSum += z[i] * Mw;
                        // Specific gravity is averaged over liquid volume: total mass divided by
                        // the sum of each member's mass over its gravity.
                        volumeSum += z[i] * Mw / specificGravities[i];
                    }
                }

                // Uses the same skip rule as Lump, so for the same inputs entry k matches the k-th
                // group Lump returns.
                if (zSum > 0.0) gravities.Add(massSum / volumeSum);
            }

            return gravities.ToArray();
        }

        private static void RejectBoundaryUnitMismatch(Component[] components, double[] mwBoundaries)
        {
            // With fewer than two boundaries a single range covers every positive molar mass, so
            // the check is skipped.
            if (mwBoundaries.Length < 2 || components.Length == 0) return;

            double heaviest = 0.0;
            for (int i = 0; i < components.Length; i++)
            {
                double Mw = components[i].Mw;
                if (Mw > heaviest) heaviest = Mw;
            }
            if (heaviest <= 0.0 || !double.IsFinite(heaviest)) return;

            double lowest = double.PositiveInfinity;
            for (int g = 0; g < mwBoundaries.Length; g++)
            {
                double boundary = mwBoundaries[g];
                if (boundary < lowest) lowest = boundary;
            }
            // Example: a heaviest component of 0.3 kg/mol with boundaries 150 and 300 puts the
            // lowest boundary at 500 times the component, above the factor of 10, so this throws;
            // boundaries of 0.15 and 0.3 pass.
            if (!double.IsFinite(lowest) || lowest <= heaviest * BoundaryUnitMismatchFactor) return;

            throw new ArgumentException(FormattableString.Invariant(
                $"Molecular-weight boundaries must be kg/mol, the same unit as Component.Mw. The lowest boundary is {lowest:G6} and the heaviest component is {heaviest:G6} kg/mol, {lowest / heaviest:F1} times the component. That gap is a g/mol boundary passed where kg/mol belongs. Pass kg/mol boundaries. Lump does not rescale them."),
                nameof(mwBoundaries));
        }

        private static (double lower, double upper) GroupRange(double[] mwBoundaries, int g)
        {
            // Example: boundaries [0.2, 0.4] give (0, 0.2] and (0.2, ∞). The last boundary never
            // acts as an upper limit, so heavier components still join the last group.
            double lower = g == 0 ? 0.0 : mwBoundaries[g - 1];
            double upper = g == mwBoundaries.Length - 1 ? double.PositiveInfinity : mwBoundaries[g];
            return (lower, upper);
        }
    }
}
