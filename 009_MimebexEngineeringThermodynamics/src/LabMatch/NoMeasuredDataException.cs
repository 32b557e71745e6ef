using System;

namespace Mimebex.Engineering.Thermodynamics.LabMatch
{
    /// <summary>
    /// Thrown by <see cref="Regression.RunAgainst"/> when the starting point lines no
    /// measured value up against its calculation.
    /// </summary>
    public sealed class NoMeasuredDataException : InvalidOperationException
    {
        /// <summary>
        /// Parameterless, since there is one cause: a starting point that matches nothing. The
        /// message carries the reason.
        /// </summary>
        public NoMeasuredDataException()
            : base("A regression needs at least one measured value to match. Every candidate " +
                   "scores identically against an empty lab table, so the run would report its " +
                   "starting point as optimal.") { }
    }
}
