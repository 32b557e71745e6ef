using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.DCA.DeclineModels;

/// <summary>
/// Semi-analytic p/z rate-time relation for a gas well in boundary-dominated flow, after Ansah,
/// Knowles and Buba (2000). With the wellbore pseudopressure negligible, q/qi = (p/z)²/(p/z)i², and
/// with the decline D/Di taken linear in (p/z)/(p/z)i with shape α (α = 1: μ·ct constant), the
/// balance gives q = qi·α²/(exp(α·β·t/2) - (1 - α))², where β is the initial decline Di. α = 1
/// is exponential decline qi·exp(-β·t); α = 0 is Arps b = 1/2, qi/(1 + β·t/2)². Parameters are
/// [qi, α, β].
/// </summary>
public class AnsahKnowlesBubaDecline : DeclineModelBase
{
    public double Qi => Parameters[0];

    public double Alpha => Parameters[1];

    public double Beta => Parameters[2];

    public AnsahKnowlesBubaDecline(double qi, double alpha, double beta)
        : base([qi, alpha, beta])
    {
        DeclineBounds.Rate.Validate(qi, nameof(qi));
        DeclineBounds.Exponent.Validate(alpha, nameof(alpha));
        DeclineBounds.DeclineRate.Validate(beta, nameof(beta));
    }

    public override double Rate(double time)
    {
        DeclineBounds.Time.Validate(time, nameof(time));
        double x = Beta * time / 2;
        // At α = 0 the closed form is 0/0; its limit is the Arps b = 1/2 curve.
        if (Alpha < Epsilon)
            return Qi / ((1 + x) * (1 + x));
        double denominator = Math.Exp(Alpha * x) - (1 - Alpha);
        return Qi * Alpha * Alpha / (denominator * denominator);
    }

    public override string GetParameters() => $"Qi = {Qi}, Alpha = {Alpha}, Beta = {Beta}";
}
