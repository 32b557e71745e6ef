/*
 * Reports a brine whose ion charges fail to balance, keeping the signed residual as a property and
 * printing it to six significant figures in invariant culture.
 */
using System;
using System.Globalization;

namespace Mimebex.Engineering.Thermodynamics.Electrolyte;

public sealed class UnbalancedSaltChargeException(double chargeResidual)
    : InvalidOperationException(
        "The brine's ions do not balance: the charge residual is " +
        chargeResidual.ToString("G6", CultureInfo.InvariantCulture) +
        " mol per kilogram of water. A brine needs equal positive and negative charge.")
{
    public double ChargeResidual { get; } = chargeResidual;
}
