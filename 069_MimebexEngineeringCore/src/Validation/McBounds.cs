/*
 * Gathers ScalarBounds limits for decline-curve, volumetric and economic inputs, each a hard range
 * plus a narrower pair, with no wider parent.
 */
namespace Mimebex.Engineering.Core.Validation;

public static class McBounds
{
    public static readonly ScalarBounds DuongA = new("Duong a", "1/time^m", 0.01, 10, 0.5, 2);
    public static readonly ScalarBounds NetToGross = new("Net-to-Gross", "fraction", 0, 1, 0.5, 0.95);
    public static readonly ScalarBounds RecoveryFactor = new("Recovery Factor", "fraction", 0, 1, 0.1, 0.4);
    public static readonly ScalarBounds Price = new("Price", "USD/unit", 1, 500, 20, 150);
    public static readonly ScalarBounds Capex = new("CAPEX", "USD", 0, 1e10, 1e6, 2e7);
    public static readonly ScalarBounds OpexPerUnit = new("OPEX", "USD/unit", 0, 500, 5, 25);
    public static readonly ScalarBounds DiscountRate = new("Discount Rate", "fraction", 0, 1, 0.05, 0.2);
    /// <summary>
    /// The hard range stops at plus or minus 0.99, so a correlation of exactly 1 or -1 lies outside
    /// it.
    /// </summary>
    public static readonly ScalarBounds Correlation = new("Correlation", "-", -0.99, 0.99, -0.5, 0.5);
    public static readonly ScalarBounds Npv = new("NPV", "USD", -1e12, 1e12, -1e7, 1e8);
}
