/*
 * Checks the rod-pump helpers against hand-worked numbers: displacement from plunger area or
 * diameter, effective stroke with and without an optional fourth term, and the Mills acceleration
 * factors and top pumping speed. The optional geometry string decides the sign of the c/h term.
 * Null counts as conventional, while a blank or unrecognised name throws ArgumentException.
 */
using Mimebex.PO.Module.Udf.Category.RP;

namespace Mimebex.Tests.UdfRP;

public class UdfRPTests
{
    [Fact]
    public void Displacement_InBarrelsPerDay()
    {
        // 2 in2 · 100 in · 10 SPM = 2000 in3/min; · 1440 min/d / (231 in3/gal · 42 gal/bbl) = 296.85 bbl/d.
        Assert.Equal(2000.0 * 1440 / 9702, PumpFunctions.Displacement(2, 100, 10), 9);
        // d = 2 in is an area of π in2.
        Assert.Equal(Math.PI * 1000 * 1440 / 9702, PumpFunctions.DisplacementFromDiameter(2, 100, 10), 9);
    }

    [Fact]
    public void EffectiveStroke_OmittedOvertravelIsZero()
    {
        Assert.Equal(88, PumpFunctions.EffectiveStroke(100, 10, 2), 12);
        Assert.Equal(92, PumpFunctions.EffectiveStroke(100, 10, 2, 4), 12);
    }

    [Fact]
    public void Mills_GeometryArgumentSwapsTheMotionTerms()
    {
        // S·N^2/70,471.2 with (1 + c/h) up and (1 - c/h) down on a conventional unit.
        Assert.Equal(10000 * 1.2 / 70471.2, LoadFunctions.MillsAccelerationFactorF1(100, 10, 0.2), 12);
        // Both 'Air Balanced' and 'air_balanced' are accepted; the air-balanced geometry flips F1
        // to (1 − c/h) and F2 to (1 + c/h).
        Assert.Equal(10000 * 0.8 / 70471.2, LoadFunctions.MillsAccelerationFactorF1(100, 10, 0.2, "Air Balanced"), 12);
        Assert.Equal(10000 * 1.2 / 70471.2, LoadFunctions.MillsAccelerationFactorF2(100, 10, 0.2, "air_balanced"), 12);
        // Nmax = sqrt(70,471.2·0.5/(100·0.8)) on a conventional unit.
        Assert.Equal(Math.Sqrt(70471.2 * 0.5 / 80), LoadFunctions.MaximumPumpingSpeed(100, 0.2, 0.5), 9);
    }

    [Fact]
    public void Geometry_UnknownOrBlankIsRefused_NullIsConventional()
    {
        Assert.Throws<ArgumentException>(() => LoadFunctions.MillsAccelerationFactorF1(100, 10, 0.2, "beam"));
        Assert.Throws<ArgumentException>(() => LoadFunctions.MillsAccelerationFactorF2(100, 10, 0.2, " "));
        Assert.Equal(10000 * 1.2 / 70471.2, LoadFunctions.MillsAccelerationFactorF1(100, 10, 0.2, null!), 12);
    }
}
