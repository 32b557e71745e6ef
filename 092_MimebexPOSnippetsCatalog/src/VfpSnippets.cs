/*
 * Holds sample layouts for vertical flow performance: bottom-hole flowing pressure from wellhead
 * pressure by Beggs and Brill, by Hagedorn and Brown, and for single-phase gas. Each layout lists
 * its inputs one per row and ends with a formula that passes every input's B cell in row order.
 */
using System.Collections.Generic;
using System.Linq;

namespace Mimebex.PO.Snippets.Catalog
{
    /// <summary>
    /// The two multiphase layouts share the same first eleven rows and values. Beggs and Brill adds
    /// pipe_angle as row 12, and its formula in row 13 reads B1 to B12. Hagedorn and Brown has no
    /// angle row, and its formula in row 12 reads B1 to B11.
    /// </summary>
    internal static class VfpSnippets
    {
        /// <summary>
        /// A pipe ID of 2.441 in and a roughness of 0.00025 recur across all three layouts as
        /// shared example tubing; the 90 degree angle appears only in Beggs and Brill and the gas
        /// layout. The gas layout enters Qg 5 in mmscf/d, the same unit as the 0.75 in the
        /// multiphase samples. It takes Ug and Z as typed values rather than computing them, so its
        /// ten inputs run B1 to B10 with the formula in row 11. An inserted row moves every later
        /// input down one cell, so each B reference after it would need to change.
        /// </summary>
        internal static IReadOnlyList<SnippetDocument> All { get; } = new[]
        {
            new SnippetDocument(
                id: "po.fn.vfp.beggsbrill.pin",
                layout: new[]
                {
                    new[] { "Ql", "1500", "Liquid rate [bbl/d]" },
                    new[] { "Qg", "0.75", "Gas rate [mmscf/d]" },
                    new[] { "P_out", "200", "Wellhead pressure [psi]" },
                    new[] { "T_degF", "150", "Mid-pipe temperature [degF]" },
                    new[] { "Rho_l", "53", "Liquid density [lb/ft3]" },
                    new[] { "Ul", "1.5", "Liquid viscosity [cP]" },
                    new[] { "SG_gas", "0.75", "Gas specific gravity" },
                    new[] { "IFT_gl", "30", "Gas-liquid interfacial tension [dyne/cm]" },
                    new[] { "pipe_ID", "2.441", "Tubing inner diameter [in]" },
                    new[] { "pipe_length", "8000", "Tubing length [ft]" },
                    new[] { "pipe_roughness", "0.00025", "Relative roughness" },
                    new[] { "pipe_angle", "90", "Angle from horizontal, vertical producer [dega]" },
                    new[] { "PO.VFP.BeggsBrill.Pin", "=PO.VFP.BeggsBrill.Pin(B1,B2,B3,B4,B5,B6,B7,B8,B9,B10,B11,B12)", "Bottom-hole flowing pressure by Beggs and Brill [psi]" }
                }),

            new SnippetDocument(
                id: "po.fn.vfp.hagedornbrown.pin",
                layout: new[]
                {
                    new[] { "Ql", "1500", "Liquid rate [bbl/d]" },
                    new[] { "Qg", "0.75", "Gas rate [mmscf/d]" },
                    new[] { "P_out", "200", "Wellhead pressure [psi]" },
                    new[] { "T_degF", "150", "Mid-pipe temperature [degF]" },
                    new[] { "Rho_l", "53", "Liquid density [lb/ft3]" },
                    new[] { "Ul", "1.5", "Liquid viscosity [cP]" },
                    new[] { "SG_gas", "0.75", "Gas specific gravity" },
                    new[] { "IFT_gl", "30", "Gas-liquid interfacial tension [dyne/cm]" },
                    new[] { "pipe_ID", "2.441", "Tubing inner diameter [in]" },
                    new[] { "pipe_length", "8000", "Tubing length [ft]" },
                    new[] { "pipe_roughness", "0.00025", "Relative roughness" },
                    new[] { "PO.VFP.HagedornBrown.Pin", "=PO.VFP.HagedornBrown.Pin(B1,B2,B3,B4,B5,B6,B7,B8,B9,B10,B11)", "Bottom-hole flowing pressure by Hagedorn and Brown [psi]" }
                }),

            new SnippetDocument(
                id: "po.fn.vfp.gas.pin",
                layout: new[]
                {
                    new[] { "Qg", "5", "Gas rate [mmscf/d]" },
                    new[] { "P_out", "1000", "Wellhead pressure [psi]" },
                    new[] { "T_degF", "175", "Mid-pipe temperature [degF]" },
                    new[] { "SG_gas", "0.65", "Gas specific gravity" },
                    new[] { "Ug", "0.018", "Gas viscosity [cP]" },
                    new[] { "Z", "0.9", "Gas compressibility factor" },
                    new[] { "pipe_ID", "2.441", "Tubing inner diameter [in]" },
                    new[] { "pipe_length", "10000", "Tubing length [ft]" },
                    new[] { "pipe_roughness", "0.00025", "Relative roughness" },
                    new[] { "pipe_angle", "90", "Angle from horizontal, vertical producer [dega]" },
                    new[] { "PO.VFP.Gas.Pin", "=PO.VFP.Gas.Pin(B1,B2,B3,B4,B5,B6,B7,B8,B9,B10)", "Bottom-hole flowing pressure, single-phase gas [psi]" }
                })
        };
    }
}
