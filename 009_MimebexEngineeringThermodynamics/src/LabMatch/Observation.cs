using System;

namespace Mimebex.Engineering.Thermodynamics.LabMatch
{
    /// <summary>
    /// One row of a measured laboratory table.
    /// </summary>
    public abstract record Observation
    {
        /// <summary>
        /// Applies when Weight is not set in an initializer; the init check runs only when it is
        /// set.
        /// </summary>
        private double _weight = 1.0;

        /// <summary>
        /// Relative importance of this observation in the objective. Defaults to unweighted.
        /// </summary>
        public double Weight
        {
            get => _weight;
            init
            {
                // Zero is allowed, keeping a row that adds nothing. NaN and infinities are refused
                // because they would corrupt the summed objective.
                if (!double.IsFinite(value) || value < 0)
                    throw new ArgumentOutOfRangeException(nameof(Weight), value,
                        "Observation weight must be finite and non-negative.");

                _weight = value;
            }
        }
    }
}
