using System;
using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.Core.Validation;
using Mimebex.Numerics;

namespace Mimebex.Engineering.RTA;

/// <summary>The <b>well-test dimensionless</b> family: dimensionless rate and dimensionless time.</summary>
/// <remarks>
/// <para>Each member is the product of one normalized rate or time and one group.</para>
/// <para>Every function has two forms. The scalar <c>double</c> member validates its arguments and may be called directly. The series overload applies the scalar member to every element and returns a new array.</para>
/// </remarks>
public static class WellTestDimensionless
{
    /// <summary>The dimensionless oil rate of an oil normalized rate and the dimensionless oil rate group.</summary>
    public static double OilRate(double oilNormalizedRate, double oilWellTestRateGroup)
    {
        // The normalized rate goes through the same check as the group, so a zero, negative, NaN
        // or infinite rate throws here instead of giving a non-positive dimensionless rate.
        RequirePositiveGroup(oilNormalizedRate, nameof(oilNormalizedRate));
        RequirePositiveGroup(oilWellTestRateGroup, nameof(oilWellTestRateGroup));
        // Worked example: a rate group of 0.004 and a normalized rate of 250 give q_D = 1.0.
        return oilWellTestRateGroup * oilNormalizedRate;
    }

    /// <summary>Series form of <see cref="OilRate(double,double)"/>: the dimensionless rate of every oil normalized rate of the series.</summary>
    /// <remarks>Every element is validated; the result is a new array of the same length.</remarks>
    public static double[] OilRate(OilDailySeries series, double oilWellTestRateGroup)
    {
        ArgumentNullException.ThrowIfNull(series);
        double[] qO = NormalizedRate.Oil(series);
        var qD = new double[qO.Length];
        // Every element goes through the scalar form, so one bad sample throws and no partial
        // array is returned.
        for (int i = 0; i < qO.Length; i++) qD[i] = OilRate(qO[i], oilWellTestRateGroup);
        return qD;
    }

    /// <summary>The dimensionless gas rate of a gas normalized rate and the dimensionless gas rate group.</summary>
    public static double GasRate(double gasNormalizedRate, double gasWellTestRateGroup)
    {
        RequirePositiveGroup(gasNormalizedRate, nameof(gasNormalizedRate));
        RequirePositiveGroup(gasWellTestRateGroup, nameof(gasWellTestRateGroup));
        return gasWellTestRateGroup * gasNormalizedRate;
    }

    /// <summary>Series form of <see cref="GasRate(double,double)"/>: the dimensionless rate of every gas normalized rate of the series.</summary>
    /// <remarks>Every element is validated; the result is a new array of the same length.</remarks>
    public static double[] GasRate(GasDailySeries series, double gasWellTestRateGroup)
    {
        ArgumentNullException.ThrowIfNull(series);
        double[] qSc = NormalizedRate.Gas(series);
        var qD = new double[qSc.Length];
        for (int i = 0; i < qSc.Length; i++) qD[i] = GasRate(qSc[i], gasWellTestRateGroup);
        return qD;
    }

    /// <summary>The dimensionless time <i>t</i><sub>Dd</sub> = Λ<sub>t</sub> · <i>t</i> of a time in days.</summary>
    public static double OilTimeOnArea(double timeDays, double wellTestTimeGroup)
    {
        DeclineBounds.TimePositive.Validate(timeDays, nameof(timeDays));
        RequirePositiveGroup(wellTestTimeGroup, nameof(wellTestTimeGroup));
        // Worked example: a time group of 0.02 and 50 days give t_Dd = 1.0.
        return wellTestTimeGroup * timeDays;
    }

    /// <summary>Series form of <see cref="OilTimeOnArea(double,double)"/>: the sample axis is the oil material-balance time.</summary>
    /// <remarks>Every element is validated; the result is a new array of the same length.</remarks>
    public static double[] OilTimeOnArea(OilDailySeries series, double wellTestTimeGroup)
    {
        ArgumentNullException.ThrowIfNull(series);
        double[] tP = MaterialBalanceTime.Oil(series);
        var tD = new double[tP.Length];
        for (int i = 0; i < tP.Length; i++) tD[i] = OilTimeOnArea(tP[i], wellTestTimeGroup);
        return tD;
    }

    /// <summary>The dimensionless gas time <i>t</i><sub>Dd</sub> = Λ<sub>t</sub> · <i>t</i> of a pseudo time, read in days.</summary>
    public static double GasTimeOnArea(PseudoTime time, double wellTestTimeGroup)
    {
        ArgumentNullException.ThrowIfNull(time);
        // A literal keeps the member path in the message; nameof(time.Days) would yield only
        // "Days".
        DeclineBounds.TimePositive.Validate(time.Days, "time.Days");
        RequirePositiveGroup(wellTestTimeGroup, nameof(wellTestTimeGroup));
        return wellTestTimeGroup * time.Days;
    }

    /// <summary>Series form of <see cref="GasTimeOnArea(PseudoTime,double)"/>: the sample axis is the gas material-balance pseudo time.</summary>
    /// <remarks>Every element is validated; the result is a new array of the same length.</remarks>
    public static double[] GasTimeOnArea(GasDailySeries series, double wellTestTimeGroup)
    {
        ArgumentNullException.ThrowIfNull(series);
        PseudoTime[] tScN = MaterialBalanceTime.Gas(series);
        var tD = new double[tScN.Length];
        for (int i = 0; i < tScN.Length; i++) tD[i] = GasTimeOnArea(tScN[i], wellTestTimeGroup);
        return tD;
    }

    /// <summary>
    /// Shared by the groups and the normalized rates, so the message names both; NaN fails the
    /// finiteness test before the sign test.
    /// </summary>
    private static void RequirePositiveGroup(double value, string paramName)
    {
        if (!double.IsFinite(value) || value <= 0d)
            throw new ArgumentOutOfRangeException(paramName, value, "Well-test group and normalized rate must be finite and strictly positive.");
    }
}
