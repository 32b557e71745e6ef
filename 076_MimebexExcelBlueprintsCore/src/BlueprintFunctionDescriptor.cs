/*
 * Describes one custom function tied to a workbook: its name, description, parameter metadata and
 * return type, all fixed once the object is built.
 */
using System.Collections.Generic;
using Mimebex.Excel.Blueprints.Core.Canonical;
using Mimebex.Excel.Functions.Core;

namespace Mimebex.Excel.Blueprints.Core
{
    /// <summary>
    /// Descriptor for a blueprint-defined custom function.
    /// </summary>
    public sealed class BlueprintFunctionDescriptor
    {
        public required string Workbook { get; init; }
        public required string Name { get; init; }
        public required string Description { get; init; }
        public IReadOnlyList<ParameterMetadata> Parameters { get; init; } = [];
        /// <summary>
        /// When no return type is given, the string "Object" is used; parameters default to an
        /// empty list.
        /// </summary>
        public string ReturnType { get; init; } = "Object";
    }
}
