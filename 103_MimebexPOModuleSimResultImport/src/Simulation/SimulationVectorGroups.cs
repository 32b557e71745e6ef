using Mimebex.Eclipse.Vectors;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mimebex.PO.Module.SimResultImport.Simulation
{
    /// <summary>
    /// One checkbox in the vector-group filter: every vector whose <see cref="SimulationDataVector.GroupKey"/>
    /// equals <see cref="Key"/> is governed by it.
    /// </summary>
    /// <param name="Name">Stable id of the group.</param>
    /// <param name="Key">The vector's <c>GroupKey</c>.</param>
    /// <param name="DefaultChecked">Initial checkbox state.</param>
    /// <param name="DisplayName">What the checkbox shows.</param>
    public sealed record VectorGroupDefinition(string Name, string Key, bool DefaultChecked, string DisplayName);

    /// <summary>
    /// The vector groups a results file can be filtered by, per simulator format.
    /// </summary>
    public static class SimulationVectorGroups
    {
        /// <summary>
        /// Equals the default GroupKey of a vector, so unclassified vectors fall under Other.
        /// </summary>
        public const string OtherKey = "";
        public const string OtherName = "Other";

        /// <summary>
        /// Eclipse group letters that start checked. They are matched against each group's Letter.
        /// </summary>
        private static readonly HashSet<string> EclipseOnAtLoad = new()
        {
            "F", "G", "W",
        };

        /// <summary>
        /// Keeps the order of EclipseVectorGroups.All. The key is the group letter.
        /// </summary>
        private static readonly VectorGroupDefinition[] EclipseGroups = EclipseVectorGroups.All
            .Select(g => new VectorGroupDefinition(g.Name, g.Letter, EclipseOnAtLoad.Contains(g.Letter), g.Caption))
            .ToArray();

        /// <summary>
        /// For CMG, the key and the name are the same text. Only Layers starts unchecked.
        /// </summary>
        private static readonly VectorGroupDefinition[] CmgGroups =
        [
            new("Wells", "Wells", true, "Wells"),
            new("Groups", "Groups", true, "Groups"),
            new("Sectors", "Sectors", true, "Sectors"),
            new("Layers", "Layers", false, "Layers"),
        ];

        /// <summary>
        /// Other always starts checked, so unclassified vectors are included by default.
        /// </summary>
        private static readonly VectorGroupDefinition Other = new(OtherName, OtherKey, true, OtherName);

        /// <summary>The filterable groups for one simulator format (pure; does not touch the UI).</summary>
        public static IReadOnlyList<VectorGroupDefinition> For(SimulationFormat format) => format switch
        {
            SimulationFormat.Eclipse => EclipseGroups,
            SimulationFormat.Cmg => CmgGroups,
            _ => Array.Empty<VectorGroupDefinition>(),
        };

        /// <summary>
        /// Union of the groups needed for a set of loaded simulation results, for (re)building the
        /// filter: the formats' own groups in declaration order, followed by <see cref="Other"/> for
        /// unclassified vectors.
        /// </summary>
        public static IReadOnlyList<VectorGroupDefinition> ForFormats(IEnumerable<SimulationFormat> formats)
        {
            var result = new List<VectorGroupDefinition>();

            // Distinct plus ordering by enum value makes the list independent of file load order.
            // When two formats share a key, the first format's definition is kept.
            foreach (SimulationFormat format in formats.Distinct().OrderBy(f => f))
            {
                foreach (VectorGroupDefinition group in For(format))
                {
                    if (!result.Any(g => g.Key == group.Key))
                    {
                        result.Add(group);
                    }
                }
            }

            // Other is appended exactly once and always last. An empty format set yields a list
            // holding only Other.
            result.Add(Other);
            return result;
        }

        /// <summary>Human-readable name for a group key, in the format's own words.</summary>
        public static string DisplayNameFor(SimulationFormat format, string groupKey) =>
            For(format).FirstOrDefault(g => string.Equals(g.Key, groupKey, StringComparison.OrdinalIgnoreCase))
                ?.DisplayName ?? OtherName;
    }
}
