using System;
using System.Collections.Generic;
using Mimebex.Engineering.Thermodynamics.Models;

namespace Mimebex.Engineering.Thermodynamics.Activity
{
    /// <summary>
    /// Maps toolkit component names onto the names used by NeqSim's <c>INTER.csv</c> activity
    /// table. Name resolution is an explicit, pinned map; it does not live in
    /// <see cref="ComponentDatabase"/>.
    /// </summary>
    public static class NeqSimComponentNames
    {
        /// <summary>
        /// Keys match case-insensitively. Each value must be a ComponentDatabase name, otherwise
        /// the alias never resolves.
        /// </summary>
        private static readonly Dictionary<string, string> Aliases = new(StringComparer.OrdinalIgnoreCase)
        {
            ["c-hexane"] = "cyclohexane",
            ["M-cy-C6"] = "methylcyclohexane",
        };

        public static IReadOnlyDictionary<string, string> ExplicitAliases => Aliases;

        /// <summary>Resolves a name in <see cref="ComponentDatabase"/> form or a pinned source alias.</summary>
        public static bool TryCanonical(string name, out string canonical)
        {
            canonical = null!;
            if (string.IsNullOrWhiteSpace(name)) return false;

            string trimmed = name.Trim();
            // A database name takes priority over an alias. Either way, canonical is the
            // database's own Name, not the input spelling.
            if (ComponentDatabase.TryGet(trimmed, out var resolved))
            {
                canonical = resolved.Name;
                return true;
            }

            // If an alias is found but its target is not in the database, the name does not
            // resolve.
            if (Aliases.TryGetValue(trimmed, out string? alias) &&
                ComponentDatabase.TryGet(alias, out resolved))
            {
                canonical = resolved.Name;
                return true;
            }

            return false;
        }
    }
}
