namespace Mimebex.Engineering.DCA.Utilities;

/// <summary>
/// Conversions between nominal, effective, and period decline rates.
///
/// The nominal decline is the quantity that actually enters the decline arithmetic:
/// q(t) = q0 * exp(-Di * t). Operator decline sheets, however, often report an effective
/// rate - the rate realized over a whole year - so the value has to be converted with
/// 1 - exp(-Di).
/// </summary>
public static class DeclineRateConversions
{
    /// <summary>
    /// Nominal to effective decline rate.
    /// </summary>
    public static double NominalToEffective(double nominalDecline)
    {
        if (nominalDecline < 0)
            throw new ArgumentOutOfRangeException(nameof(nominalDecline), "Nominal decline rate must be >= 0");

        // Example: a nominal rate of 0.5 gives 1 - e^-0.5 ≈ 0.393 effective, and 0 gives 0.
        return 1.0 - Math.Exp(-nominalDecline);
    }

    /// <summary>
    /// Effective to nominal decline rate.
    /// </summary>
    public static double EffectiveToNominal(double effectiveDecline)
    {
        if (effectiveDecline < 0 || effectiveDecline >= 1.0)
            throw new ArgumentOutOfRangeException(nameof(effectiveDecline), "Effective decline rate must be in [0, 1)");

        // An effective rate of 1 would need ln(0), which is why the upper bound is open.
        return -Math.Log(1.0 - effectiveDecline);
    }

    /// <summary>
    /// Annual to monthly effective decline.
    /// </summary>
    public static double AnnualToMonthly(double annualDecline)
    {
        if (annualDecline < 0 || annualDecline >= 1.0)
            throw new ArgumentOutOfRangeException(nameof(annualDecline), "Annual decline rate must be in [0, 1)");

        // Twelve equal monthly steps compound to the annual rate: (1 - monthly)^12 = 1 - annual.
        // Example: an annual rate of 0.5 gives ≈ 0.0561 monthly.
        return 1.0 - Math.Pow(1.0 - annualDecline, 1.0 / 12.0);
    }

    /// <summary>
    /// Monthly to annual effective decline.
    /// </summary>
    public static double MonthlyToAnnual(double monthlyDecline)
    {
        if (monthlyDecline < 0 || monthlyDecline >= 1.0)
            throw new ArgumentOutOfRangeException(nameof(monthlyDecline), "Monthly decline rate must be in [0, 1)");

        return 1.0 - Math.Pow(1.0 - monthlyDecline, 12.0);
    }

    /// <summary>
    /// Daily to annual effective decline.
    /// </summary>
    public static double DailyToAnnual(double dailyDecline)
    {
        if (dailyDecline < 0 || dailyDecline >= 1.0)
            throw new ArgumentOutOfRangeException(nameof(dailyDecline), "Daily decline rate must be in [0, 1)");

        // This assumes a 365-day year, and AnnualToDaily inverts it.
        return 1.0 - Math.Pow(1.0 - dailyDecline, 365.0);
    }

    /// <summary>
    /// Annual to daily effective decline.
    /// </summary>
    public static double AnnualToDaily(double annualDecline)
    {
        if (annualDecline < 0 || annualDecline >= 1.0)
            throw new ArgumentOutOfRangeException(nameof(annualDecline), "Annual decline rate must be in [0, 1)");

        return 1.0 - Math.Pow(1.0 - annualDecline, 1.0 / 365.0);
    }
}
