using Mimebex.Engineering.DCA.DeclineModels;
using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.DCA.FPP;

/// <summary>
/// A linear ramp from 0 to QPlateau over TimeBuildup, then QPlateau held for TimePlateau, then an
/// Arps hyperbolic decline from QPlateau whose clock restarts at the end of the plateau.
/// </summary>
public class BasicProfile : DeclineModelBase
{
    public double TimeBuildup => Parameters[0];

    public double TimePlateau => Parameters[1];

    public double QPlateau => Parameters[2];

    public double Di => Parameters[3];

    public double B => Parameters.Length > 4 ? Parameters[4] : 0;

    public BasicProfile(
        double time_buildup, 
        double time_plateau, 
        double Q_plateau, 
        double Di) 
        : this(time_buildup, time_plateau, Q_plateau, Di, 0)
    {
    }

    public BasicProfile(
        double time_buildup,
        double time_plateau,
        double Q_plateau,
        double Di,
        double b) 
        : base([ time_buildup, time_plateau, Q_plateau, Di, b ])
    {
        DeclineBounds.Time.Validate(time_buildup, nameof(time_buildup));
        DeclineBounds.Time.Validate(time_plateau, nameof(time_plateau));
        DeclineBounds.Rate.Validate(Q_plateau, nameof(Q_plateau));
        DeclineBounds.DeclineRate.Validate(Di, nameof(Di));
        DeclineBounds.ArpsB.Validate(b, nameof(b));
    }

    public override double Rate(double time)
    {
        DeclineBounds.Time.Validate(time, nameof(time));

        double rate;

        double tr = TimeBuildup;
        double tc = TimePlateau;
        double ts = tr + tc;

        // Time 0 returns 0 even when there is no buildup.
        if (Math.Abs(time) < Epsilon)
        {
            rate = 0;
        }
        else if (time < tr)   // Rate buildup
        {
            rate = (QPlateau / (tr <= Epsilon ? 1 : tr)) * time;
        }
        else if (time < ts + Epsilon) // Plateau
        {
            rate = QPlateau;
        }
        else // Declining 
        {
            var arps = new ArpsHyperbolicDecline(QPlateau, Di, B);

            // Decline from time >= (tr + tc)
            rate = arps.Rate(time - ts);
        }
        return rate;
    }


    public override double Cumulative(double time)
    {
        DeclineBounds.Time.Validate(time, nameof(time));

        double tr = TimeBuildup;
        double tp = TimePlateau;
        double ts = tr + tp;
        double result = 0;

        // Handle trivial cases
        if (time <= 0)
            return 0;

        // PHASE 1: Buildup (0 to tr)
        if (time <= tr)
        {
            // Cumulative for linear ramp: Q(t) = QPlateau * (t / tr)
            // Integral of Q(t) dt from 0 to time = QPlateau * time^2 / (2 * tr)
            
            if (tr <= Epsilon)
            {
                result = 0;
            }
            else
            {
                // Example: QPlateau = 100, tr = 4 and time = 2 give 100 / 8 * 4 = 50.
                result = QPlateau / (2.0 * tr) * time * time;
            }
            
            return result;
        }
        
        // PHASE 2: Plateau (tr to ts)
        // Add the full buildup volume first.
        if (tr > Epsilon)
        {
            // The ramp's full volume is a triangle, half of QPlateau * tr. At time = tr this
            // equals the buildup branch, so the cumulative is continuous there.
            result += QPlateau * tr / 2.0;
        }

        if (time <= ts)
        {
            // Integrate Q = QPlateau from tr to time
            result += QPlateau * (time - tr);
            return result;
        }

        // Add the full plateau volume: QPlateau * tp
        result += QPlateau * tp;

        // PHASE 3: Decline (ts to time)
        // Integrate the decline segment starting at time (time - ts) so its decline 
        // curvature is starting at its t=0 (which corresponds to ts in the profile)
        // and we integrate up to the profile time 'time'.
        double tDecline = time - ts;
        var arps = new ArpsHyperbolicDecline(QPlateau, Di, B);
        result += arps.Cumulative(tDecline);

        return result;
    }

    public override double TimeToReachRate(double rateLimit, double tolerance = 1e-9, int maxIterations = 100)
    {
        rateLimit = NormalizeRateLimit(rateLimit);

        double tr = TimeBuildup;
        double tp = TimePlateau;
        double ts = (tr + tp);  // End of plateau
        double qp = QPlateau;
        
        // Special case: if rateLimit >= plateau rate, answer is the plateau end
        if (rateLimit >= qp - tolerance)
        {
            // A limit at or above the plateau rate, within tolerance, returns the end of the
            // plateau rather than the earlier time at which the ramp reaches it.
            return ts;
        }
        
        // The decline begins at ts
        // Build a decline curve starting at QPlateau and starting at time=0

        var arps = new ArpsHyperbolicDecline(QPlateau, Di, B);
        double tlocal = arps.TimeToReachRate(rateLimit, tolerance, maxIterations);

        if (double.IsNaN(tlocal) || double.IsInfinity(tlocal))
           return double.PositiveInfinity;

        return ts + tlocal;
    }

    public override string GetParameters()
    {
        return $"TimeBuildup = {TimeBuildup}, TimePlateau = {TimePlateau}, QPlateau = {QPlateau}, Di = {Di}, B = {B}";
    }
}
