/*
 * Describes one loaded results file as a row the UI can expand and select. It keeps the vectors
 * read from the file, the simulator format they were read as and the sheet they are placed on.
 * Vector count, axis keys and step counts are not stored but recomputed from Vectors on every
 * read, so they follow whatever the list holds at that moment.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Mimebex.PO.Module.SimResultImport.Simulation;

namespace Mimebex.PO.Module.SimResultImport.Models
{
    public partial class SimResultFileModel : ObservableObject
    {
        [ObservableProperty]
        private bool _isExpanded = false;

        [ObservableProperty]
        private bool _isSelected = false;

        public ObservableCollection<SimResultFileModel> Children { get; } = new();

        /// <summary>
        /// The vectors list is kept as passed in, not copied, so later changes to that list show up
        /// in every derived value.
        /// </summary>
        public SimResultFileModel(string fileName, string fullPath, string sheetName,
            List<SimulationDataVector> vectors, SimulationFormat format)
        {
            FileName = fileName;
            FullPath = fullPath;
            SheetName = sheetName;
            Vectors = vectors;
            Format = format;
        }

        public string FileName { get; }

        public string FullPath { get; }

        /// <summary>
        /// SheetName is the only property that can be reassigned after construction.
        /// </summary>
        public string SheetName { get; set; }

        public List<SimulationDataVector> Vectors { get; }

        public int VectorCount => Vectors.Count;

        /// <summary>Simulator the file was read as.</summary>
        public SimulationFormat Format { get; }

        /// <summary>The distinct axis keys of the file's vectors, in ordinal order.</summary>
        public IReadOnlyList<string> AxisKeys =>
            Vectors.Select(v => v.AxisKey).Distinct().OrderBy(k => k, StringComparer.Ordinal).ToList();

        /// <summary>Zero when the file holds no vectors.</summary>
        public int Steps => Vectors.Count == 0 ? 0 : Vectors.Max(v => v.Steps);

        /// <summary>Time steps contributed by <paramref name="axisKey"/> (0 if none are selected).</summary>
        public int StepsFor(string axisKey) =>
            Vectors.Where(v => v.AxisKey == axisKey).Select(v => v.Steps).DefaultIfEmpty(0).Max();
    }
}
