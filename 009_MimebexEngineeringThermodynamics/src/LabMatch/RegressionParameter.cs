using System;

namespace Mimebex.Engineering.Thermodynamics.LabMatch
{
    /// <summary>
    /// A calculation input the lab-matching regression may refine, together with the bounds the
    /// search holds it inside.
    /// </summary>
    public sealed class RegressionParameter
    {
        public string Name { get; }
        public double Lower { get; }
        public double Upper { get; }

        /// <summary>
        /// Where the search starts. Must sit inside [<see cref="Lower"/>,
        /// <see cref="Upper"/>]; an initial point outside the box is refused.
        /// </summary>
        public double Initial { get; }

        public RegressionParameter(string name, double lower, double upper, double initial)
        {
            // Rejects null, empty and whitespace-only names, because excursions are reported by
            // name.
            ArgumentException.ThrowIfNullOrWhiteSpace(name);

            // Checked first: NaN compares false every time, so it would slip through the ordering
            // checks below.
            if (!double.IsFinite(lower) || !double.IsFinite(upper) || !double.IsFinite(initial))
                throw new ArgumentException(
                    $"Parameter '{name}' has a non-finite bound or initial value.", nameof(name));

            // Equal bounds are refused as well, so every parameter has a box of nonzero width for
            // the search.
            if (lower >= upper)
                throw new ArgumentException(
                    $"Parameter '{name}' has lower bound {lower} at or above upper bound {upper}.",
                    nameof(lower));

            // An initial value exactly on a bound is accepted.
            if (initial < lower || initial > upper)
                throw new ArgumentException(
                    $"Parameter '{name}' starts at {initial}, outside [{lower}, {upper}].",
                    nameof(initial));

            Name = name;
            Lower = lower;
            Upper = upper;
            Initial = initial;
        }

        /// <summary>True if <paramref name="value"/> lies inside [<see cref="Lower"/>, <see cref="Upper"/>].</summary>
        public bool Contains(double value) => value >= Lower && value <= Upper;
    }
}
