using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.MBE.Aquifer;

/// <summary>
/// Schilthuis steady-state aquifer model (McCain 2.4).
/// </summary>
public static class SchilthuisAquifer
{
    /// <summary>
    /// Instantaneous influx rate, q = C · (pi − p)
    /// </summary>
    /// <param name="C">Aquifer influx constant (bbl/day/psi)</param>
    /// <param name="pi">Initial aquifer pressure (psi)</param>
    /// <param name="p">Current aquifer pressure (psi)</param>
    /// <returns>Influx rate (bbl/day)</returns>
    public static double InfluxRate(double C, double pi, double p)
    {
        Validate.That(C, nameof(C)).IsPositive();
        Validate.That(pi, nameof(pi)).IsPositive();
        Validate.That(p, nameof(p)).IsNonNegative();

        // Rejecting p above pi keeps the rate non-negative.
        if (p > pi) throw new ArgumentException("Current pressure cannot exceed initial pressure.");

        // With C = 2, pi = 200 and p = 180, the rate is 40.
        return C * (pi - p);
    }

    /// <summary>
    /// Cumulative water influx We (bbl) using trapezoidal rule.
    /// Formula: We = C * Σ [(pi - p_avg) * Δt]
    /// </summary>
    /// <param name="C">Aquifer influx constant (bbl/day/psi)</param>
    /// <param name="pi">Initial aquifer pressure (psi)</param>
    /// <param name="pressures">Array of pressure values (psi)</param>
    /// <param name="times">Array of time values (days). Must be same length as pressures.</param>
    /// <returns>Cumulative water influx (bbl) at each time step</returns>
    public static double[] CumulativeInflux(double C, double pi, double[] pressures, double[] times)
    {
        Validate.That(C, nameof(C)).IsPositive();
        Validate.That(pi, nameof(pi)).IsPositive();

        if (pressures.Length != times.Length)
            throw new ArgumentException("Pressures and times arrays must have the same length.");

        if (pressures.Length < 2)
            throw new ArgumentException("At least 2 data points are required.");

        var result = new double[pressures.Length];
        result[0] = 0;

        for (var i = 1; i < pressures.Length; i++)
        {
            var firstTime = times[i] - times[i - 1];

            if (firstTime <= 0)
                throw new ArgumentException("Times must be strictly increasing.");

            var firstDelta = pi - pressures[i - 1];
            var secondDelta = pi - pressures[i];
            // Unlike InfluxRate, pressures above pi are accepted here; they give a negative drive
            // that lowers the cumulative. With pi = 200, p = [200, 190, 180], t = [0, 100, 200]
            // and C = 2, the result is [0, 1000, 4000].
            var midDrive = (firstDelta + secondDelta) / 2.0;
            result[i] = result[i - 1] + C * midDrive * firstTime;
        }

        return result;
    }

    /// <summary>
    /// Calculate total cumulative influx for a full production history.
    /// </summary>
    /// <param name="C">Aquifer influx constant (bbl/day/psi)</param>
    /// <param name="pi">Initial aquifer pressure (psi)</param>
    /// <param name="pressures">Array of pressure values (psi)</param>
    /// <param name="times">Array of time values (days)</param>
    /// <returns>Total cumulative water influx (bbl)</returns>
    public static double TotalInflux(double C, double pi, double[] pressures, double[] times)
    {
        var cumulative = CumulativeInflux(C, pi, pressures, times);
        // CumulativeInflux guarantees at least two elements.
        return cumulative[cumulative.Length - 1];
    }

    /// <summary>
    /// Least-squares estimate of C from the observed cumulative influx, using the
    /// trapezoidal influx factor <c>Σ (pi − p_avg) · Δt</c>, which does not depend on C.
    /// </summary>
    public static double EstimateConstant(double[] We, double pi, double[] pressures, double[] times)
    {
        if (We.Length != pressures.Length || We.Length != times.Length)
            throw new ArgumentException("All arrays must have the same length.");

        if (We.Length < 2)
            throw new ArgumentException("At least 2 data points are required.");

        var maxDrive = 0.0;
        var pScale = Math.Abs(pi);
        for (var i = 0; i < pressures.Length; i++)
        {
            // Absolute drive, so excursions above pi also count toward identifiability.
            maxDrive = Math.Max(maxDrive, Math.Abs(pi - pressures[i]));
            pScale = Math.Max(pScale, Math.Abs(pressures[i]));
        }

        // Same relative threshold as RegressionTolerance.RelativeSpread, written as a literal.
        if (maxDrive <= 1e-8 * pScale)
            throw new ArgumentException(
                "The pressure never leaves pi by more than 1e-8 relative, so C cannot be identified.",
                nameof(pressures));

        // influxFactor equals CumulativeInflux with C = 1, so the model is We ≈ C·influxFactor.
        var influxFactor = new double[We.Length];
        influxFactor[0] = 0;
        for (var i = 1; i < We.Length; i++)
        {
            // Times are not checked for order here; non-increasing intervals enter the sum as they
            // are.
            var deltaT = times[i] - times[i - 1];
            var deltaP1 = pi - pressures[i - 1];
            var deltaP2 = pi - pressures[i];
            influxFactor[i] = influxFactor[i - 1] + (((deltaP1 + deltaP2) / 2.0) * deltaT);
        }

        var weightedCumulative = 0.0;
        var weightSum = 0.0;
        for (var i = 0; i < We.Length; i++)
        {
            weightedCumulative += We[i] * influxFactor[i];
            weightSum += influxFactor[i] * influxFactor[i];
        }

        if (weightSum == 0)
            throw new ArgumentException(
                "The times do not advance while the pressure is off pi, so C cannot be identified.",
                nameof(times));

        // This is a least-squares line through the origin: factor [0, 1000, 4000] with We [0,
        // 2000, 8000] gives 34e6/17e6 = 2.
        return weightedCumulative / weightSum;
    }

    /// <summary>
    /// Calculate theoretical C using radial flow.
    /// C = (0.00708 · k · h · θ/360) / (µw · ln(ra/rr))
    /// </summary>
    /// <param name="k">Aquifer permeability (md)</param>
    /// <param name="h">Aquifer thickness (ft)</param>
    /// <param name="muw">Aquifer water viscosity (cp)</param>
    /// <param name="ra">Ultimate aquifer radius (ft)</param>
    /// <param name="rr">Reservoir radius (ft)</param>
    /// <param name="theta">Aquifer-encroachment angle (degrees, default 360.0).</param>
    /// <returns>Influx constant C (bbl/day/psi)</returns>
    public static double TheoreticalConstant(
        double k,
        double h,
        double muw,
        double ra,
        double rr,
        double theta = 360)
    {
        Validate.That(k, nameof(k)).IsPositive();
        Validate.That(h, nameof(h)).IsPositive();
        Validate.That(muw, nameof(muw)).IsPositive();
        MbeBounds.AquiferRadius.Validate(ra, nameof(ra));
        Validate.That(rr, nameof(rr)).IsPositive();
        MbeBounds.EncroachmentAngle.Validate(theta, nameof(theta));

        if (ra <= rr) throw new ArgumentException("Aquifer radius must be greater than reservoir radius.");

        var fraction = theta / 360.0;
        // Same expression as FetkovichAquifer.ProductivityIndexRadial with a constant-pressure
        // boundary.
        return 0.00708 * k * h * fraction / (muw * Math.Log(ra / rr));
    }
}
