using Mimebex.Engineering.PTA.Gas;

namespace Mimebex.Engineering.RTA;

internal static class GasPseudoTimeSolver
{
	internal static double GasCompressibility(double pressure, GasPvtSurface surface)
	{
		double z = surface.ZFactor(pressure);
		// The 0.001 floor keeps the step nonzero at very low pressure. At 5000 the step is 0.005.
		double step = Math.Max(0.001, 1E-6 * pressure);
		// Probes that fall off the surface are caught, so an edge node falls back to a one-sided
		// difference instead of throwing.
		bool hasRight = TryZFactor(pressure + step, surface, out double zRight);
		bool hasLeft = TryZFactor(pressure - step, surface, out double zLeft);
		double derivative;
		if (hasRight && hasLeft)
		{
			derivative = (zRight - zLeft) / (2.0 * step);
		}
		else if (hasRight)
		{
			derivative = (zRight - z) / step;
		}
		else if (hasLeft)
		{
			derivative = (z - zLeft) / step;
		}
		else
		{
			// A one-node surface cannot supply a pressure derivative. Keep the
			// unresolved contribution neutral rather than inventing z(p)/p.
			derivative = 0.0;
		}

		// cg = 1/p − (dz/dp)/z. With a zero derivative this reduces to 1/p.
		return 1.0 / pressure - derivative / z;
	}

	internal static double AveragePressure(
		double targetZOverPressure,
		double upperPressure,
		GasPvtSurface surface)
	{
		// z(p)/p is non-monotonic at gas-condensate entry pressures. Find a
		// bracket on the high-pressure lobe, then bisect only where the target
		// is strictly between the function values at the two bracket endpoints.
		double high = upperPressure;
		double delta = 0.02 * high;
		double low = high;
		bool foundBracket = false;
		// An off-surface or non-positive candidate halves the step, and a value below the target
		// widens it by 1.5. After 200 attempts the search gives up and throws.
		for (int attempt = 0; attempt < 200 && !foundBracket; ++attempt)
		{
			double candidate = high - delta;
			if (candidate <= 0.0)
			{
				delta *= 0.5;
				continue;
			}

			if (!TryZOverPressure(candidate, surface, out double candidateValue))
			{
				// The candidate is outside the calibrated surface; step back
				// toward the high pressure.
				delta *= 0.5;
				continue;
			}

			if (candidateValue >= targetZOverPressure)
			{
				low = candidate;
				foundBracket = true;
			}
			else
			{
				delta *= 1.5;
			}
		}

		if (!foundBracket)
		{
			throw new ArgumentOutOfRangeException(
				nameof(surface),
				upperPressure,
				"The gas PVT surface does not reach the average reservoir pressure "
				+ "the gas material balance needs.");
		}

		for (int i = 0; i < 60; ++i)
		{
			double mid = 0.5 * (low + high);
			// Once the midpoint stops falling strictly between the endpoints, further halving
			// cannot change anything in double precision.
			if (mid <= low || mid >= high)
			{
				break;
			}

			// low stays on the side where z/p exceeds the target, so the bracket never leaves the
			// high-pressure lobe.
			if (ZOverPressure(mid, surface) > targetZOverPressure)
			{
				low = mid;
			}
			else
			{
				high = mid;
			}
		}

		return 0.5 * (low + high);
	}

	internal static double ZOverPressure(double pressure, GasPvtSurface surface)
	{
		// The Try wrappers turn this exception into false, so the search skips such candidates.
		if (pressure <= 0.0)
		{
			throw new ArgumentOutOfRangeException(
				nameof(pressure),
				pressure,
				"The average reservoir pressure must be strictly positive.");
		}

		return surface.ZFactor(pressure) / pressure;
	}

	private static bool TryZFactor(
		double pressure,
		GasPvtSurface surface,
		out double zFactor)
	{
		try
		{
			zFactor = surface.ZFactor(pressure);
			return true;
		}
		catch (ArgumentOutOfRangeException)
		{
			zFactor = 0.0;
			return false;
		}
	}

	private static bool TryZOverPressure(
		double pressure,
		GasPvtSurface surface,
		out double value)
	{
		try
		{
			value = ZOverPressure(pressure, surface);
			return true;
		}
		catch (ArgumentOutOfRangeException)
		{
			value = 0.0;
			return false;
		}
	}
}
