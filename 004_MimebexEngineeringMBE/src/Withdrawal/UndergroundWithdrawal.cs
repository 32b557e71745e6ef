using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.MBE.Withdrawal;

/// <summary>
/// Underground withdrawal F, the reservoir volume of everything produced (Havlena-Odeh).
/// </summary>
public static class UndergroundWithdrawal
{
    /// <summary>
    /// F = Np·(Bo + (Rp − Rs)·Bg) + Wp·Bw. For example, Np = 1e6, Bo = 1.2, Rp = 800, Rs = 500,
    /// Bg = 0.001, Wp = 1e5 and Bw = 1 give 1e6·1.5 + 1e5 = 1.6e6.
    /// </summary>
    public static double ForOilReservoir(double Np, double Bo, double Rp, double Rs, double Bg, double Wp, double Bw)
    {
        Validate.That(Np, nameof(Np)).IsNonNegative();
        Validate.That(Bo, nameof(Bo)).IsPositive();
        Validate.That(Rp, nameof(Rp)).IsNonNegative();
        Validate.That(Rs, nameof(Rs)).IsNonNegative();
        Validate.That(Bg, nameof(Bg)).IsPositive();
        Validate.That(Wp, nameof(Wp)).IsNonNegative();
        Validate.That(Bw, nameof(Bw)).IsPositive();

        // Free gas produced beyond the gas still in solution, Rp − Rs, is taken at the current Bg.
        return Np * (Bo + (Rp - Rs) * Bg) + Wp * Bw;
    }

    /// <summary>
    /// F = Gp·Bg + Wp·Bw. For example, Gp = 1e9 and Bg = 0.001 give 1e6 before the water term.
    /// </summary>
    public static double ForGasReservoir(double Gp, double Bg, double Wp, double Bw)
    {
        Validate.That(Gp, nameof(Gp)).IsNonNegative();
        Validate.That(Bg, nameof(Bg)).IsPositive();
        Validate.That(Wp, nameof(Wp)).IsNonNegative();
        Validate.That(Bw, nameof(Bw)).IsPositive();

        return Gp * Bg + Wp * Bw;
    }
}
