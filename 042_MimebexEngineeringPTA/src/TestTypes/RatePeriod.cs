namespace Mimebex.Engineering.PTA.TestTypes;

/// <summary>
/// Represents a single rate period with a start time and production rate in STB/day.
/// </summary>
public readonly record struct RatePeriod(double StartTimeHours, double RateStbPerDay);
