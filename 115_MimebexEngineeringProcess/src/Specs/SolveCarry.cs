/*
 * Caches the latest result of each unit by unit name so a solver can skip recomputing it. The
 * caller calls TryReuse before computing a unit and Record after computing it. A cache hit needs
 * the very same operation object, compared by reference, and inputs that CarryInputs.Same accepts.
 * Both methods take one lock, so a single instance can be shared across threads.
 */
using System;
using System.Collections.Generic;
using Mimebex.Engineering.Process.Flowsheet;

namespace Mimebex.Engineering.Process.Specs
{
    // A unit whose instance and inputs are unchanged since it was last recorded is not recomputed;
    // its recorded result is reused.
    internal sealed class SolveCarry
    {
        /// <summary>
        /// Ordinal comparison, so unit names that differ only in case get separate entries.
        /// </summary>
        private readonly Dictionary<string, Entry> _entries
            = new Dictionary<string, Entry>(StringComparer.Ordinal);
        private readonly object _gate = new object();

        internal bool TryReuse(string unit, IUnitOperation instance, UnitInputs inputs,
                               out UnitResult result)
        {
            lock (_gate)
            {
                result = null;
                if (!_entries.TryGetValue(unit, out var entry)) return false;
                // An operation rebuilt by a set spec's write is a new object, so it misses here
                // even if its values are equal.
                if (!ReferenceEquals(entry.Unit, instance)) return false;
                if (!CarryInputs.Same(entry.Inputs, inputs)) return false;

                result = entry.Result;
                return true;
            }
        }

        internal void Record(string unit, IUnitOperation instance, UnitInputs inputs, UnitResult result)
        {
            lock (_gate)
            {
                // Replaces any earlier entry for this unit, so only the most recent instance,
                // inputs and result are kept.
                _entries[unit] = new Entry(instance, inputs, result);
            }
        }

        private sealed class Entry
        {
            public Entry(IUnitOperation unit, UnitInputs inputs, UnitResult result)
            {
                Unit = unit;
                Inputs = inputs;
                Result = result;
            }

            internal IUnitOperation Unit { get; }

            internal UnitInputs Inputs { get; }

            internal UnitResult Result { get; }
        }
    }
}
