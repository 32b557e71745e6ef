using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.DCA.DeclineModels;

/// <summary>
/// Arps (1945) decline, q = qi / (1 + b·Di·t)^(1/b), with the exponential (b = 0) and harmonic
/// (b = 1) limits. Parameters are [qi, Di, b]; Di is the initial nominal decline per unit time.
/// </summary>
public class ArpsHyperbolicDecline : DeclineModelBase
{
    public double Qi => Parameters[0];

    public double Di => Parameters[1];

    public double B => Parameters[2];

    public ArpsHyperbolicDecline(double qi, double di, double b)
        : base([qi, di, b])
    {
        DeclineBounds.Rate.Validate(qi, nameof(qi));
        DeclineBounds.DeclineRate.Validate(di, nameof(di));
        DeclineBounds.ArpsB.Validate(b, nameof(b));
    }

    public override double Rate(double time)
    {
        DeclineBounds.Time.Validate(time, nameof(time));

        // Example: qi 1000, Di 0.5, b 0.5 at t 4 gives 1000 / (1 + 1)^2 = 250.
        if (Math.Abs(B) < Epsilon)
            return Qi * Math.Exp(-Di * time);
        if (Math.Abs(B - 1) < Epsilon)
            return Qi / (1 + Di * time);
        return Qi / Math.Pow(1 + B * Di * time, 1 / B);
    }

    public override double Cumulative(double time)
    {
        DeclineBounds.Time.Validate(time, nameof(time));

        // With no decline the rate stays at qi, and every closed form below would divide by zero.
        if (Di < Epsilon)
            return Qi * time;
        if (Math.Abs(B) < Epsilon)
            return Qi / Di * (1 - Math.Exp(-Di * time));
        if (Math.Abs(B - 1) < Epsilon)
            return Qi / Di * Math.Log(1 + Di * time);
        // Example: qi 1000, Di 0.5, b 0.5 at t 4 gives 1000 / 0.25 · (1 - 2^-1) = 2000.
        return Qi / (Di * (1 - B)) * (1 - Math.Pow(1 + B * Di * time, 1 - 1 / B));
    }

    public override double TimeToReachRate(double rateLimit, double tolerance = 1e-9, int maxIterations = 100)
    {
        rateLimit = NormalizeRateLimit(rateLimit);

        if (rateLimit >= Qi)
            return 0.0;
        // A zero limit, or a flat curve, is never reached.
        if (rateLimit <= 0 || Di < Epsilon)
            return double.PositiveInfinity;
        // Inverse of the rate: ln(qi/q)/Di for b = 0, ((qi/q)^b - 1)/(b·Di) otherwise. Example:
        // qi 1000, q 250, Di 0.5, b 0.5 gives (2 - 1)/0.25 = 4.
        if (Math.Abs(B) < Epsilon)
            return Math.Log(Qi / rateLimit) / Di;
        return (Math.Pow(Qi / rateLimit, B) - 1) / (B * Di);
    }

    public override string GetParameters() => $"Qi = {Qi}, Di = {Di}, B = {B}";
}

/// <summary>
/// Arps exponential decline, q = qi·exp(-Di·t): the hyperbolic form with b held at 0.
/// </summary>
public class ArpsExponentialDecline : ArpsHyperbolicDecline
{
    public ArpsExponentialDecline(double qi, double di)
        : base(qi, di, 0.0)
    {
    }

    /// <summary>Only qi and Di are fitted; b is fixed.</summary>
    public override int FreeParameterCount => 2;
}

/// <summary>
/// Arps harmonic decline, q = qi / (1 + Di·t): the hyperbolic form with b held at 1.
/// </summary>
public class ArpsHarmonicDecline : ArpsHyperbolicDecline
{
    public ArpsHarmonicDecline(double qi, double di)
        : base(qi, di, 1.0)
    {
    }

    /// <summary>Only qi and Di are fitted; b is fixed.</summary>
    public override int FreeParameterCount => 2;
}
