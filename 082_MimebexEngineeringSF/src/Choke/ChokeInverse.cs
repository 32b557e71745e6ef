using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.SF.Choke
{
    /// <summary>
    /// Numerical inverse of a choke rate function: solves for the diameter or the
    /// upstream pressure that yields a target liquid rate.
    /// </summary>
    internal static class ChokeInverse
    {
        /// <summary>
        /// Bisection stops once the bracket is narrower than this fraction of its upper end.
        /// </summary>
        private const double RelativeWidth = 1e-10;
        private const int MaxIterations = 200;
        private const double ScanFactor = 1.25;
        private const double LowestRise = 1e-9;

        // Smallest pressure rise the root solver can resolve above downstream pressure.
        internal static double LowestUpstreamPressure(double downstreamPressure) =>
            downstreamPressure + LowestRise * Math.Max(downstreamPressure, 1.0);

        /// <summary>
        /// Solves for effective diameter: <c>Qo(d) = liquidRate</c>. Qo is assumed to
        /// increase monotonically with diameter, so bisection applies.
        /// </summary>
        internal static double SolveDiameter(Func<double, double> rate, double liquidRate)
        {
            double lowDiameter = LengthBounds.ChokeDiameter.Min;
            double highDiameter = LengthBounds.ChokeDiameter.Max;
            // Both ends are evaluated once. Because rate increases with diameter, any target
            // between them has a root inside the bounds.
            double reachableLow = rate(lowDiameter);
            double reachableHigh = rate(highDiameter);
            if (liquidRate < reachableLow || liquidRate > reachableHigh)
            {
                throw Unreachable(liquidRate,
                    $"choke diameters from {lowDiameter:G6} to {highDiameter:G6} in",
                    reachableLow, reachableHigh);
            }

            return Bisect(rate, liquidRate, lowDiameter, highDiameter);
        }

        /// <summary>
        /// Solves for upstream pressure: <c>Qo(P) = liquidRate</c>. The pressure range is
        /// scanned upward from the lowest pressure in geometric steps, and the root is
        /// bisected between the first sample reaching the target and the one before it.
        /// </summary>
        internal static double SolveWellheadPressure(
            Func<double, double> rate,
            double liquidRate,
            double lowestPressure)
        {
            // The scan stops at the wellhead pressure bound.
            double highestPressure = PressureBounds.Wellhead.Max;
            // The first sample is taken outside TryRate, so a rejection at the lowest pressure
            // throws instead of ending the scan.
            List<(double Pressure, double Rate)> ascending =
            [
                (lowestPressure, rate(lowestPressure)),
            ];
            // Steps grow by 1.25 and the last is clamped, so the bound is sampled unless a
            // pressure is rejected first. lowestPressure must be positive, or multiplying never
            // advances.
            for (double pressure = lowestPressure; pressure < highestPressure;)
            {
                pressure = Math.Min(pressure * ScanFactor, highestPressure);
                // The first rejected pressure ends the scan. LastAccepted narrows in on the edge
                // so the top of the usable range is kept.
                if (!TryRate(rate, pressure, out double sampleRate))
                {
                    // the rate is rejected here; keep the largest accepted pressure below it
                    ascending.Add(LastAccepted(rate, ascending[^1], pressure));
                    break;
                }

                ascending.Add((pressure, sampleRate));
            }

            double reachableLow = ascending[0].Rate;
            // Only the first sample reaching the target matters. Rate need only rise between it
            // and the sample before.
            int bracket = ascending.FindIndex(point => point.Rate >= liquidRate);
            if (liquidRate < reachableLow || bracket < 0)
            {
                throw Unreachable(liquidRate,
                    $"upstream pressures from {ascending[0].Pressure:G6} to {ascending[^1].Pressure:G6} psi",
                    reachableLow, ascending.Max(point => point.Rate));
            }

            // If the lowest pressure already gives enough rate, it is returned as is.
            return bracket == 0
                ? lowestPressure
                : Bisect(rate, liquidRate, ascending[bracket - 1].Pressure, ascending[bracket].Pressure);
        }

        /// <summary>
        /// Samples the rate. An <see cref="ArgumentOutOfRangeException"/> or a non-finite
        /// result marks the pressure as rejected; any other exception surfaces.
        /// </summary>
        private static bool TryRate(Func<double, double> rate, double pressure, out double liquidRate)
        {
            try
            {
                liquidRate = rate(pressure);
                return double.IsFinite(liquidRate);
            }
            catch (ArgumentOutOfRangeException)
            {
                liquidRate = 0;
                return false;
            }
        }

        /// <summary>
        /// The largest pressure the solver still accepts, bracketed by the last accepted
        /// sample and the first rejected one.
        /// </summary>
        private static (double Pressure, double Rate) LastAccepted(
            Func<double, double> rate,
            (double Pressure, double Rate) accepted,
            double rejected)
        {
            double low = accepted.Pressure;
            double lowRate = accepted.Rate;
            double hi = rejected;
            for (int i = 0; i < MaxIterations && hi - low > RelativeWidth * hi; i++)
            {
                double mid = 0.5 * (low + hi);
                // The endpoints are adjacent doubles, so further halving cannot move.
                if (mid <= low || mid >= hi)
                {
                    break;
                }

                if (TryRate(rate, mid, out double midRate))
                {
                    (low, lowRate) = (mid, midRate);
                }
                else
                {
                    hi = mid;
                }
            }

            return (low, lowRate);
        }

        private static double Bisect(Func<double, double> rate, double target, double lo, double hi)
        {
            for (int i = 0; i < MaxIterations && hi - lo > RelativeWidth * hi; i++)
            {
                double mid = 0.5 * (lo + hi);
                if (mid <= lo || mid >= hi)
                {
                    break;
                }

                // Relies on rate increasing: a result below target moves the low end up. The
                // midpoint of the final bracket is the answer.
                if (rate(mid) < target)
                {
                    lo = mid;
                }
                else
                {
                    hi = mid;
                }
            }

            return 0.5 * (lo + hi);
        }

        internal static void ValidateLiquidRate(double liquidRate)
        {
            // NaN, infinities, zero and negative rates are rejected.
            if (!double.IsFinite(liquidRate) || liquidRate <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(liquidRate), liquidRate,
                    "Liquid rate must be positive.");
            }
        }

        internal static void ValidateFluids(
            double oilApiGravity,
            double gasSpecificGravity,
            double waterCut,
            double upstreamTemperature)
        {
            GravityBounds.Api.Validate(oilApiGravity, nameof(oilApiGravity));
            GravityBounds.Gas.Validate(gasSpecificGravity, nameof(gasSpecificGravity));
            // Water cut is held to the mole-fraction bounds.
            FractionBounds.Mole.Validate(waterCut, nameof(waterCut));
            TemperatureBounds.Any.Validate(
                Temperature.FromDegF(upstreamTemperature));
        }

        /// <summary>
        /// The invariant culture keeps the number format in the message independent of the current
        /// culture.
        /// </summary>
        private static ArgumentException Unreachable(
            double liquidRate,
            FormattableString span,
            double lowestRate,
            double highestRate) =>
            new(string.Create(System.Globalization.CultureInfo.InvariantCulture,
                    $"Liquid rate {liquidRate:G6} bbl/d cannot be reached: {span}"
                    + $" give {lowestRate:G6} to {highestRate:G6} bbl/d."),
                nameof(liquidRate));
    }
}
