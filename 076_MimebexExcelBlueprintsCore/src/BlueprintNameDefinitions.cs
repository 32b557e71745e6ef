namespace Mimebex.Excel.Blueprints.Core
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Mimebex.Excel.Core.Snapshots;

    /// <summary>
    /// The display definitions for a Blueprint's declared names, defaulted to an empty string when not defined.
    /// </summary>
    public static class BlueprintNameDefinitions
    {
        /// <summary>
        /// Every name declared by a Blueprint's shape, defined or not, so a listing prints the roles in full and says which are
        /// missing. The key set is exactly <see cref="BlueprintShape.Names"/>; the empty string is the not-defined marker a
        /// caller can keep or replace.
        /// </summary>
        public static IReadOnlyDictionary<string, string> Of(
            BlueprintDetail detail,
            ExcelStateSnapshot? snapshot)
        {
            ArgumentNullException.ThrowIfNull(detail);

            var defined = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            // Only lambda names count, so a range with a role's name still leaves that role at "".
            // A later name that differs only in case overwrites an earlier one.
            foreach (var name in (snapshot?.Names ?? []).Where(n => n.IsLambda))
            {
                defined[name.Name] = name.RefersTo ?? "";
            }

            var definitions = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            // Keys compare case-insensitively, so shape names that differ only in case share one
            // entry.
            foreach (var name in detail.Shape.Names)
            {
                definitions[name] = defined.GetValueOrDefault(name, "");
            }

            return definitions;
        }
    }
}
