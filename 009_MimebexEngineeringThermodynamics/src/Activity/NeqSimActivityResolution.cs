/*
 * Carries the outcome of resolving activity parameters for a list of components: the column set
 * asked for, the resolved names, any warnings, and the coefficient matrices when nothing was
 * missing. ToModel turns a complete result into an Nrtl model. Otherwise it throws
 * MissingActivityParametersException listing every warning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mimebex.Engineering.Thermodynamics.Models;

namespace Mimebex.Engineering.Thermodynamics.Activity
{
    public enum NeqSimActivityColumns
    {
        Nrtl,
        HuronVidal,
        WongSandler
    }

    public sealed class MissingActivityParametersException : InvalidOperationException
    {
        /// <summary>
        /// Join runs before the Warnings assignment, so a null or empty list raises
        /// ArgumentException instead of building an exception with no message.
        /// </summary>
        public MissingActivityParametersException(IReadOnlyList<string> warnings) : base(Join(warnings)) =>
            Warnings = warnings.ToArray();

        public IReadOnlyList<string> Warnings { get; }

        private static string Join(IReadOnlyList<string> warnings) =>
            warnings is not null && warnings.Count > 0 ? string.Join(Environment.NewLine, warnings)
            : throw new ArgumentException("At least one warning is required.", nameof(warnings));
    }

    /// <summary>
    /// A strict NeqSim resolution result.
    /// </summary>
    public sealed class NeqSimActivityResolution
    {
        private readonly NrtlCoefficients _coefficients;

        /// <summary>
        /// The resolver passes null coefficients whenever warnings is non-empty; the completeness
        /// check in ToModel keeps that null away from Nrtl.
        /// </summary>
        internal NeqSimActivityResolution(NeqSimActivityColumns columns, string[] components, List<string> warnings, NrtlCoefficients coefficients)
        {
            Columns = columns;
            Components = components;
            Warnings = warnings.ToArray();
            _coefficients = coefficients;
        }

        public NeqSimActivityColumns Columns { get; }
        public IReadOnlyList<string> Components { get; }
        public IReadOnlyList<string> Warnings { get; }
        public bool IsComplete => Warnings.Count == 0;

        /// <summary>Builds the requested model, or fails with every omission listed.</summary>
        public Nrtl ToModel()
        {
            if (!IsComplete) throw new MissingActivityParametersException(Warnings);
            return new Nrtl(_coefficients, Components);
        }
    }
}
