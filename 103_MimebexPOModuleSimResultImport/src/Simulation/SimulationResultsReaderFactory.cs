using System;
using System.Collections.Generic;
using System.IO;
using Mimebex.PO.Module.SimResultImport.Cmg;
using Mimebex.PO.Module.SimResultImport.Eclipse;

namespace Mimebex.PO.Module.SimResultImport.Simulation
{
    /// <summary>Default factory: resolves a supported file to the reader that understands it by its
    /// file-name extension. An unsupported extension fails loudly rather than falling back to Eclipse,
    /// so a misnamed file is reported instead of being misparsed.</summary>
    public sealed class SimulationResultsReaderFactory : ISimulationResultsReaderFactory
    {
        /// <summary>File filter for the open dialog.</summary>
        public string DialogFilter
        {
            get
            {
                // The entries are description|pattern pairs. The first one combines both formats,
                // so it is the filter the dialog applies by default.
                return "Simulation results|*.SMSPEC;*.FSMSPEC;*.sr3|" +
                       "Eclipse Summary|*.SMSPEC;*.FSMSPEC|" +
                       "CMG Results|*.sr3|" +
                       "All files|*.*";
            }
        }

        /// <summary>
        /// Keys carry the leading dot because Path.GetExtension returns the extension with it. The
        /// comparer ignores case, so ".smspec" and ".SR3" both match.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, SimulationFormat> FormatByExtension =
            new Dictionary<string, SimulationFormat>(StringComparer.OrdinalIgnoreCase)
            {
                [".SMSPEC"] = SimulationFormat.Eclipse,
                [".FSMSPEC"] = SimulationFormat.Eclipse,
                [".sr3"] = SimulationFormat.Cmg
            };

        /// <summary>Whether a file, judged by its file-name extension alone, is one the factory can read.</summary>
        public static bool IsSupported(string path) =>
            !string.IsNullOrWhiteSpace(path) && FormatByExtension.ContainsKey(Path.GetExtension(path));

        public ISimulationResultsReader Create(string datasetFileName)
        {
            // A null path is treated as "", which has no extension. It therefore ends in the
            // NotSupportedException below rather than an argument exception, as does any name
            // without an extension.
            string extension = Path.GetExtension(datasetFileName ?? "");

            if (!FormatByExtension.TryGetValue(extension, out SimulationFormat format))
            {
                throw new NotSupportedException(
                    $"'{extension}' is not a supported simulation results format. Expected an Eclipse " +
                    $"summary (.SMSPEC/.FSMSPEC) or CMG results (.sr3) file.");
            }

            // The default arm catches a format that is in the extension map but has no reader case
            // here.
            return format switch
            {
                SimulationFormat.Eclipse => new EclipseSummaryVectorReader(datasetFileName),
                SimulationFormat.Cmg => new CmgSr3VectorReader(datasetFileName),
                _ => throw new NotSupportedException($"No reader for {format}.")
            };
        }
    }
}
