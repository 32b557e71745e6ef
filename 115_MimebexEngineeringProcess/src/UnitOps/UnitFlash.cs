namespace Mimebex.Engineering.Process.UnitOps;

using System.Runtime.CompilerServices;
using Mimebex.Engineering.Thermodynamics.Flash;
using Mimebex.Engineering.Thermodynamics.Models;

internal static class UnitFlash
{
    /// <summary>
    /// Runs a unit's flash in the requested saturation branch. A pressure-vapour fraction spec that names no
    /// branch and misses with the vapour branch among its ambiguous roots is run once more on
    /// <see cref="SaturationBranch.Upper" />. Every other miss keeps its <see cref="FlashSpecNotConvergedException" />.
    /// </summary>
    internal static PhaseEquilibrium Flash(
        IFluidPackage package,
        FlashSpec spec,
        ReadOnlySpan<double> composition,
        FlashGuess? guess = null
    )
    {
        // The filter catches only a pressure-vapour-fraction miss with no branch named and vapour
        // among its ambiguous roots. Every other miss leaves this method unchanged.
        try
        {
            return package.Flash(spec, composition, guess);
        }
        catch (FlashSpecNotConvergedException miss)
            when (spec is FlashSpec.PVF pvf
                && pvf.Branch == SaturationBranch.Auto
                && miss.AmbiguousRoots.Contains(SaturationBranch.Upper))
        {
            // The retry reuses the same guess. A miss here is not caught again and reaches the
            // caller.
            return package.Flash(pvf with { Branch = SaturationBranch.Upper }, composition, guess);
        }
    }

    /// <summary>
    /// Runs a unit's flash once: starts it from the port's cached solution when one exists, converts a specification
    /// it rejects into the <see cref="UnitOperationException" /> its callers document, insists its search converged,
    /// and keeps the solution as the next call's start.
    /// </summary>
    internal static PhaseEquilibrium Once(
        string unit,
        string port,
        IFluidPackage package,
        FlashSpec spec,
        ReadOnlySpan<double> composition,
        UnitContext context,
        string? cacheKey = null
    )
    {
        ArgumentNullException.ThrowIfNull(context);
        context.Cancellation.ThrowIfCancellationRequested();

        // A cache key lets one port keep separate warm starts for several flashes. Without one,
        // the port name is the key.
        var cachedFor = cacheKey ?? port;

        FlashGuess? guess = null;
        var cache = context.WarmStart;
        if (cache is not null && cache.TryGet(cachedFor, out var prior))
        {
            guess = prior;
        }

        PhaseEquilibrium result;
        try
        {
            result = Flash(package, spec, composition, guess);
        }
        catch (FlashSpecNotConvergedException miss)
        {
            throw UnitOperationException.FlashFailed(unit, port, miss);
        }
        catch (ArgumentException rejected)
        {
            throw new UnitOperationException(
                unit,
                port,
                $"{unit} flash on port '{port}' rejected the specification.",
                rejected
            );
        }

        // An unconverged result throws here, before the cache write below, so it never seeds a
        // later call's start.
        if (!result.Converged)
        {
            throw new UnitOperationException(
                unit,
                port,
                $"{unit} flash on port '{port}' did not converge ({spec.GetType().Name}).",
                null
            );
        }

        // Only converged solutions are stored. A null cache skips storing.
        cache?.Set(cachedFor, FlashGuess.From(result));
        return result;
    }
}
