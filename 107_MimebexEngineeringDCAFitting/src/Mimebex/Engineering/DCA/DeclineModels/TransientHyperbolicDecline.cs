using MathNet.Numerics.Integration;
using Mimebex.Numerics.Special;
using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.DCA.DeclineModels;

/// <summary>
/// Transient hyperbolic model (Fulford and Blasingame, 2013). The Arps exponent moves from bi to bf
/// around the end of linear flow:
/// b(t) = bi - (bi - bf)·exp(-exp(-c·(t - telf) + e^γ)), with c = e^γ/(1.5·telf) and γ Euler's
/// constant. Since b = d(1/D)/dt, D(t) = 1/(1/Di + ∫0..t b), which has a closed form in the
/// exponential integral E1, and q = qi·exp(-∫0..t D). Parameters are [qi, Di, bi, bf, telf]. With
/// a positive terminal time the decline continues as Arps hyperbolic with exponent bterm from
/// the rate and decline reached at tterm.
/// </summary>
public class TransientHyperbolicDecline : DeclineModelBase
{
    private const double EulerGamma = 0.57721566490153286;

    private static readonly double ExpGamma = Math.Exp(EulerGamma);

    public double Qi => Parameters[0];

    public double Di => Parameters[1];

    public double Bi => Parameters[2];

    public double Bf => Parameters[3];

    public double Telf => Parameters[4];

    /// <summary>Arps exponent after <see cref="Tterm"/>.</summary>
    public double Bterm { get; }

    /// <summary>Start of the terminal segment; 0 for none.</summary>
    public double Tterm { get; }

    public TransientHyperbolicDecline(double qi, double di, double bi, double bf, double telf, double bterm = 0, double tterm = 0)
        : base([qi, di, bi, bf, telf])
    {
        DeclineBounds.Rate.Validate(qi, nameof(qi));
        DeclineBounds.DeclineRate.Validate(di, nameof(di));
        DeclineBounds.ArpsB.Validate(bi, nameof(bi));
        DeclineBounds.ArpsB.Validate(bf, nameof(bf));
        DeclineBounds.TimePositive.Validate(telf, nameof(telf));
        DeclineBounds.ArpsB.Validate(bterm, nameof(bterm));
        DeclineBounds.Time.Validate(tterm, nameof(tterm));
        Bterm = bterm;
        Tterm = tterm;
    }

    private bool HasTerminal => Tterm > 0;

    /// <summary>
    /// ∫0..t b(τ) dτ = bi·t - (bi - bf)/c·(E1(u(t)) - E1(u(0))), with u(τ) = exp(-c·(τ - telf) + e^γ).
    /// c and E1(u(0)) depend only on the parameters, so callers evaluate them once.
    /// </summary>
    private double IntegratedB(double time, double c, double e1AtZero)
    {
        if (time <= 0)
            return 0.0;
        // With bi = bf the exponent is constant and the transition term drops out.
        if (Math.Abs(Bi - Bf) < Epsilon)
            return Bi * time;
        double ut = Math.Exp(-c * (time - Telf) + ExpGamma);
        // E1(u) = -Ei(-u).
        return Bi * time - (Bi - Bf) / c * (-ExponentialIntegral.Ei(-ut) - e1AtZero);
    }

    private double TransitionRate => ExpGamma / (1.5 * Telf);

    private double E1AtZero => -ExponentialIntegral.Ei(-Math.Exp(TransitionRate * Telf + ExpGamma));

    /// <summary>The transient D(t), before any terminal segment.</summary>
    private double TransientD(double time) => 1.0 / (1.0 / Di + IntegratedB(time, TransitionRate, E1AtZero));

    /// <summary>
    /// The transient rate, before any terminal segment. ∫0..t D is taken over s = ln(1 + κ·τ),
    /// κ = Di·max(bi, bf): for a constant b the integrand D·dτ/ds is the constant 1/b, and across
    /// the b transition it stays smooth, so fixed 16-point Gauss-Legendre rules are enough.
    /// </summary>
    private double TransientRate(double time)
    {
        if (Di < Epsilon || time <= 0)
            return Qi;
        double kappa = Di * Math.Max(Bi, Bf);
        // With b = 0 throughout, D stays at Di.
        if (kappa < Epsilon)
            return Qi * Math.Exp(-Di * time);
        double c = TransitionRate;
        double e1AtZero = E1AtZero;
        double Integrand(double s)
        {
            double growth = Math.Exp(s);
            double tau = (growth - 1) / kappa;
            return growth / (kappa * (1.0 / Di + IntegratedB(tau, c, e1AtZero)));
        }

        // The b transition ends a few telf after telf, so the range is split there and each side
        // gets its own rule.
        double split = Math.Log(1 + kappa * Math.Min(time, 4 * Telf));
        double end = Math.Log(1 + kappa * time);
        double integral = GaussLegendreRule.Integrate(Integrand, 0.0, split, 16)
            + (end > split ? GaussLegendreRule.Integrate(Integrand, split, end, 16) : 0.0);
        return Qi * Math.Exp(-integral);
    }

    private ArpsHyperbolicDecline TerminalSegment() => new(TransientRate(Tterm), TransientD(Tterm), Bterm);

    public override double Rate(double time)
    {
        DeclineBounds.Time.Validate(time, nameof(time));
        if (HasTerminal && time > Tterm)
            return TerminalSegment().Rate(time - Tterm);
        return TransientRate(time);
    }

    public override double Cumulative(double time)
    {
        DeclineBounds.Time.Validate(time, nameof(time));
        if (HasTerminal && time > Tterm)
            return DeclineQuadrature.Integrate(TransientRate, Tterm) + TerminalSegment().Cumulative(time - Tterm);
        return DeclineQuadrature.Integrate(TransientRate, time);
    }

    /// <summary>
    /// D(t) = 1/(1/Di + ∫0..t b), in closed form.
    /// </summary>
    public override double DeclineRate(double time)
    {
        DeclineBounds.Time.Validate(time, nameof(time));
        if (Di < Epsilon)
            return 0.0;
        if (HasTerminal && time > Tterm)
            return TerminalSegment().DeclineRate(time - Tterm);
        return TransientD(time);
    }

    public override string GetParameters() =>
        $"Qi = {Qi}, Di = {Di}, Bi = {Bi}, Bf = {Bf}, Telf = {Telf}, Bterm = {Bterm}, Tterm = {Tterm}";
}
