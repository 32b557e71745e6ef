/*
 * Computes the per-unit expansion terms of the oil material balance: oil with its liberated gas
 * (Eo), gas cap (Eg, EgGas), formation and connate water (Efw), their total Et weighted by the
 * gas-cap ratio m, and the two-phase factor Bt. Each method validates its inputs and applies one
 * closed-form expression. No method holds state, so callers combine the results themselves.
 */
using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.MBE.Expansion;

public static class ExpansionTerms
{
    public static double Eo(double Bo, double Boi, double Rs, double Rsi, double Bg)
    {
        Validate.That(Bo, nameof(Bo)).IsPositive();
        Validate.That(Boi, nameof(Boi)).IsPositive();
        Validate.That(Rs, nameof(Rs)).IsNonNegative();
        Validate.That(Rsi, nameof(Rsi)).IsNonNegative();
        Validate.That(Bg, nameof(Bg)).IsPositive();

        // Gas that has come out of solution since the initial state, Rsi - Rs, is converted to
        // reservoir volume with the current Bg; e.g. Bo=1.2, Boi=1.25, Rsi=500, Rs=400, Bg=0.001
        // gives -0.05 + 0.1 = 0.05.
        return Bo - Boi + (Rsi - Rs) * Bg;
    }

    public static double Eg(double Boi, double Bg, double Bgi)
    {
        Validate.That(Boi, nameof(Boi)).IsPositive();
        Validate.That(Bg, nameof(Bg)).IsPositive();
        Validate.That(Bgi, nameof(Bgi)).IsPositive();

        // Rejecting Bg < Bgi keeps Eg non-negative; EgGas has no such check and can return a
        // negative value.
        if (Bg < Bgi)
            throw new ArgumentException("Current gas FVF cannot be less than initial; gas-cap expansion would be negative.", nameof(Bg));

        return Boi * (Bg / Bgi - 1.0);
    }

    public static double EgGas(double Bg, double Bgi)
    {
        Validate.That(Bg, nameof(Bg)).IsPositive();
        Validate.That(Bgi, nameof(Bgi)).IsPositive();
        return Bg - Bgi;
    }

    public static double Efw(double Boi, double cw, double cf, double Swc, double m, double deltaP)
    {
        Validate.That(Boi, nameof(Boi)).IsPositive();
        Validate.That(cw, nameof(cw)).IsNonNegative();
        Validate.That(cf, nameof(cf)).IsNonNegative();
        Validate.That(Swc, nameof(Swc)).IsNonNegative();
        Validate.That(m, nameof(m)).IsNonNegative();
        Validate.That(deltaP, nameof(deltaP)).IsNonNegative();

        if (Swc >= 1.0)
            throw new ArgumentException("Connate water saturation must be less than 1; formation/water expansion is undefined at Swc = 1.", nameof(Swc));

        // The 1 + m factor counts pore volume under the gas cap as well as in the oil zone.
        return (1.0 + m) * Boi * ((cw * Swc + cf) / (1.0 - Swc)) * deltaP;
    }

    public static double Et(double Eo, double Eg, double Efw, double m)
    {
        Validate.That(m, nameof(m)).IsNonNegative();
        return Eo + m * Eg + Efw;
    }

    public static double Bt(double Bo, double Rs, double Rsi, double Bg)
    {
        Validate.That(Bo, nameof(Bo)).IsPositive();
        Validate.That(Rs, nameof(Rs)).IsNonNegative();
        Validate.That(Rsi, nameof(Rsi)).IsNonNegative();
        Validate.That(Bg, nameof(Bg)).IsPositive();
        return Bo + (Rsi - Rs) * Bg;
    }
}
