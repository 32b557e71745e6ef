using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.PTA.MathFunctions;

/// <summary>
/// Field-unit conversions between well-test quantities and their dimensionless forms
/// (psi, STB/d, rb/STB, cP, md, ft, 1/psi, h, bbl/psi):
/// <c>pD = k·h·Δp/(141.2·q·B·μ)</c>, <c>tD = 0.0002637·k·t/(φ·μ·ct·rw²)</c>,
/// <c>rD = r/rw</c>, <c>LD = L/rw</c>, <c>CD = 0.8936·C/(φ·ct·h·rw²)</c>.
/// </summary>
public static class Dimensionless
{
    /// <summary>Oil field-unit pressure group.</summary>
    public const double PressureGroup = 141.2;

    /// <summary>Field-unit time group per hour.</summary>
    public const double TimeGroup = 0.0002637;

    /// <summary>Field-unit storage group, 5.615/(2π).</summary>
    public const double StorageGroup = 0.8936;

    /// <summary>Dimensionless pressure of the drop Pi − P.</summary>
    public static double Pressure(double p, double pi, double q, double k, double h, double b, double mu)
    {
        PtaFluidBounds.Pressure.Validate(p, nameof(p));
        PtaFluidBounds.Pressure.Validate(pi, nameof(pi));
        ValidatePressureGroup(q, k, h, b, mu);
        return k * h * (pi - p) / (PressureGroup * q * b * mu);
    }

    /// <summary>Pressure drop Δp = 141.2·q·B·μ·pD/(k·h).</summary>
    public static double PressureDrop(double pd, double q, double k, double h, double b, double mu)
    {
        ValidatePressureGroup(q, k, h, b, mu);
        return PressureGroup * q * b * mu * pd / (k * h);
    }

    /// <summary>Dimensionless time on the wellbore radius. k = 100, t = 1, φ = 0.2, μ = 1,
    /// ct = 1e-5, rw = 0.5 gives 0.02637/5e-7 = 52740.</summary>
    public static double Time(double t, double k, double porosity, double mu, double ct, double rw)
    {
        TimeBounds.Hours.Validate(t, nameof(t));
        ValidateDiffusivity(k, porosity, mu, ct, rw);
        return TimeGroup * k * t / (porosity * mu * ct * rw * rw);
    }

    /// <summary>Elapsed time in hours for a dimensionless time.</summary>
    public static double ElapsedTime(double td, double k, double porosity, double mu, double ct, double rw)
    {
        PtaDimensionlessBounds.Time.Validate(td, nameof(td));
        ValidateDiffusivity(k, porosity, mu, ct, rw);
        return td * porosity * mu * ct * rw * rw / (TimeGroup * k);
    }

    /// <summary>Dimensionless radius r/rw.</summary>
    public static double Radius(double r, double rw)
    {
        ReservoirLengthBounds.Distance.Validate(r, nameof(r));
        ReservoirLengthBounds.WellboreRadiusPositive.Validate(rw, nameof(rw));
        return r / rw;
    }

    /// <summary>Radial distance rD·rw.</summary>
    public static double RadialDistance(double rd, double rw)
    {
        PtaDimensionlessBounds.Radius.Validate(rd, nameof(rd));
        ReservoirLengthBounds.WellboreRadiusPositive.Validate(rw, nameof(rw));
        return rd * rw;
    }

    /// <summary>Dimensionless distance L/rw.</summary>
    public static double Distance(double l, double rw)
    {
        ReservoirLengthBounds.Distance.Validate(l, nameof(l));
        ReservoirLengthBounds.WellboreRadiusPositive.Validate(rw, nameof(rw));
        return l / rw;
    }

    /// <summary>Linear distance LD·rw.</summary>
    public static double LinearDistance(double ld, double rw)
    {
        PtaDimensionlessBounds.Distance.Validate(ld, nameof(ld));
        ReservoirLengthBounds.WellboreRadiusPositive.Validate(rw, nameof(rw));
        return ld * rw;
    }

    /// <summary>Dimensionless wellbore storage CD = 0.8936·C/(φ·ct·h·rw²).</summary>
    public static double WellboreStorageCoefficient(double c, double porosity, double ct, double h, double rw)
    {
        StorageBounds.Wellbore.Validate(c, nameof(c));
        ValidateStorageGroup(porosity, ct, h, rw);
        return StorageGroup * c / (porosity * ct * h * rw * rw);
    }

    /// <summary>Wellbore storage coefficient C (bbl/psi) of a dimensionless storage.</summary>
    public static double StorageCoefficient(double cd, double porosity, double ct, double h, double rw)
    {
        PtaDimensionlessBounds.Storage.Validate(cd, nameof(cd));
        ValidateStorageGroup(porosity, ct, h, rw);
        return cd * porosity * ct * h * rw * rw / StorageGroup;
    }

    private static void ValidatePressureGroup(double q, double k, double h, double b, double mu)
    {
        PtaFluidBounds.FlowRate.Validate(q, nameof(q));
        PermeabilityBounds.Positive.Validate(k, nameof(k));
        ReservoirLengthBounds.FormationThicknessPositive.Validate(h, nameof(h));
        FvfBounds.Oil.Validate(b, nameof(b));
        PtaFluidBounds.Viscosity.Validate(mu, nameof(mu));
    }

    private static void ValidateDiffusivity(double k, double porosity, double mu, double ct, double rw)
    {
        PermeabilityBounds.Positive.Validate(k, nameof(k));
        PorosityBounds.Positive.Validate(porosity, nameof(porosity));
        PtaFluidBounds.Viscosity.Validate(mu, nameof(mu));
        CompressibilityBounds.Any.Validate(ct, nameof(ct));
        ReservoirLengthBounds.WellboreRadiusPositive.Validate(rw, nameof(rw));
    }

    private static void ValidateStorageGroup(double porosity, double ct, double h, double rw)
    {
        PorosityBounds.Positive.Validate(porosity, nameof(porosity));
        CompressibilityBounds.Any.Validate(ct, nameof(ct));
        ReservoirLengthBounds.FormationThicknessPositive.Validate(h, nameof(h));
        ReservoirLengthBounds.WellboreRadiusPositive.Validate(rw, nameof(rw));
    }
}
