using System;

namespace Mimebex.Numerics.Optimization;

/// <summary>
/// Nelder-Mead downhill simplex search. Internal; consumed by <see cref="Minimizer"/>.
/// </summary>
/// <remarks>
/// <para>Nelder-Mead with fixed reflection, expansion and contraction factors and a
/// <b>fixed</b> shrink factor of one half.</para>
/// <para>Reference: Nelder &amp; Mead, <i>Computer Journal</i> 7 (1965) 308-313.</para>
/// </remarks>
internal static class SimplexSearch
{
    /// <summary>The reflection factor.</summary>
    private static readonly double Reflection = -1.0;

    /// <summary>The expansion factor.</summary>
    private static readonly double Expansion = 2.0;

    /// <summary>The contraction factor.</summary>
    private static readonly double Contraction = 0.5;

    /// <summary>
    /// The <b>fixed</b> shrink factor.
    /// </summary>
    private static readonly double Shrink = 0.5;

    /// <summary>For the denominator to not equal to zero.</summary>
    private const double Jitter = 1e-10;

    /// <summary>
    /// Default perturbation of a zero coordinate when the caller supplied no step.
    /// </summary>
    private const double ZeroStartPerturbation = 0.00025;

    /// <summary>Default step as a fraction of a non-zero starting coordinate.</summary>
    private const double RelativeStartPerturbation = 0.05;

    /// <summary>
    /// The simplex states, as indices into the vertex array: the best, the worst, and the
    /// second worst.
    /// </summary>
    private struct Profile
    {
        public int Highest;
        public int NextHighest;
        public int Lowest;
    }

    /// <summary>
    /// Minimises a score by downhill simplex.
    /// </summary>
    /// <param name="score">The score to minimise. The search assumes it can be evaluated far outside the natural domain.</param>
    /// <param name="start">The starting point; its length fixes the dimension.</param>
    /// <param name="step">One perturbation per dimension for the starting simplex, or
    /// <see langword="null"/> for the conventional 5%-of-coordinate rule.</param>
    /// <param name="tolerance">Convergence tolerance on the relative spread of the scores.</param>
    /// <param name="maximumEvaluations">Score evaluations the search may spend.</param>
    /// <param name="point">The minimising point, or <see langword="null"/> when the budget ran out.</param>
    /// <returns><see langword="true"/> if the score spread dropped below tolerance.</returns>
    internal static bool FindMinimum(
        Func<double[], double> score,
        double[] start,
        double[]? step,
        double tolerance,
        int maximumEvaluations,
        out double[]? point)
    {
        int dimension = start.Length;
        int vertexCount = dimension + 1;
        var vertices = new double[vertexCount][];
        var errors = new double[vertexCount];

        // The seed vertex plus one perturbed along each axis.
        vertices[0] = (double[])start.Clone();
        for (int i = 0; i < dimension; i++)
        {
            // A caller step is used as given. Otherwise the step is 5% of the coordinate and keeps
            // its sign, e.g. 20 becomes 21 and −20 becomes −21. A zero coordinate steps by
            // 0.00025, so that vertex does not coincide with the seed.
            double delta = step != null
                ? step[i]
                : (start[i] == 0.0 ? ZeroStartPerturbation : start[i] * RelativeStartPerturbation);

            var vertex = new double[dimension];
            for (int j = 0; j < dimension; j++)
                vertex[j] = start[j] + (j == i ? delta : 0.0);
            vertices[i + 1] = vertex;
        }

        // Initialize errors.
        for (int i = 0; i < vertexCount; i++)
            errors[i] = score(vertices[i]);

        var centroid = new double[dimension];
        var trial = new double[dimension];

        // The dimension + 1 starting scores are not counted; evaluations starts from zero after
        // them.
        int evaluations = 0;
        int consecutiveConvergences = 0;

        // The default profile points every index at vertex 0. EvaluateSimplex recomputes Highest
        // and NextHighest each pass but compares against the carried Lowest, so the starting zero
        // must be a valid index.
        Profile profile = default;
        do
        {
            profile = EvaluateSimplex(errors, profile);

            // Converge if two consecutive steps have error differences below tolerance.
            if (HasConverged(tolerance, profile, errors))
                consecutiveConvergences++;
            else
                consecutiveConvergences = 0;

            // Two passes in a row must meet the spread test, so one near-tie among the scores does
            // not end the search.
            if (consecutiveConvergences == 2)
            {
                // The returned array is the live vertex, not a copy.
                point = vertices[profile.Lowest];
                // This extra call lets a wrapping score observe the returned point. The local
                // counter does not include it.
                score(point);
                return true;
            }

            // Otherwise proceed with the algorithm.
            double reflectionError = TryToScale(Reflection, ref profile, vertices, errors, centroid, trial, score);
            evaluations++;

            // The reflection already replaced the worst vertex and the centroid is unchanged, so
            // scaling by 2 lands at twice the reflection distance. The expanded point is kept only
            // if it beats the reflection.
            if (reflectionError <= errors[profile.Lowest])
            {
                TryToScale(Expansion, ref profile, vertices, errors, centroid, trial, score);
                evaluations++;
            }
            else if (reflectionError >= errors[profile.NextHighest])
            {
                // Read after the reflection, which may already have replaced the worst vertex. The
                // contraction then works from that reflected point.
                double errorBefore = errors[profile.Highest];
                double contractionError =
                    TryToScale(Contraction, ref profile, vertices, errors, centroid, trial, score);
                evaluations++;

                // The contraction did not improve on that vertex, so the whole simplex shrinks.
                if (contractionError >= errorBefore)
                {
                    ShrinkSimplex(profile, vertices, errors, trial, score);
                    evaluations += vertexCount;
                }
            }
        } while (evaluations < maximumEvaluations);

        // The budget is spent without converging, so the caller must supply its own fallback
        // point.
        point = null;
        return false;
    }

    /// <summary>
    /// Whether the score spread across the simplex is below tolerance.
    /// </summary>
    private static bool HasConverged(double tolerance, Profile profile, double[] errors)
    {
        double highest = errors[profile.Highest];
        double lowest = errors[profile.Lowest];
        // Example: scores 1.0001 and 1.0 give 2·0.0001/2.0001 ≈ 1e-4. Jitter keeps the denominator
        // positive, so two zero scores give 0 and count as converged.
        return (2.0 * Math.Abs(highest - lowest) / (Math.Abs(highest) + Math.Abs(lowest) + Jitter)) < tolerance;
    }

    /// <summary>
    /// Finds the current simplex state.
    /// </summary>
    private static Profile EvaluateSimplex(double[] errors, Profile profile)
    {
        // Seeding from the first two vertices needs at least two, which a single dimension already
        // gives.
        if (errors[0] > errors[1])
        {
            profile.Highest = 0;
            profile.NextHighest = 1;
        }
        else
        {
            profile.Highest = 1;
            profile.NextHighest = 0;
        }

        for (int i = 0; i < errors.Length; i++)
        {
            double error = errors[i];
            // The <= lets a tie move Lowest to the later index.
            if (error <= errors[profile.Lowest])
                profile.Lowest = i;

            if (error > errors[profile.Highest])
            {
                profile.NextHighest = profile.Highest;
                profile.Highest = i;
            }
            else if (error > errors[profile.NextHighest] && i != profile.Highest)
            {
                profile.NextHighest = i;
            }
        }

        return profile;
    }

    /// <summary>
    /// Attempts to scale the simplex and the worst vertex with it.
    /// </summary>
    private static double TryToScale(
        double factor,
        ref Profile profile,
        double[][] vertices,
        double[] errors,
        double[] centroid,
        double[] trial,
        Func<double[], double> score)
    {
        int dimension = trial.Length;
        int vertexCount = vertices.Length;

        // Determine the centroid of the simplex.
        Array.Clear(centroid);
        for (int i = 0; i < vertexCount; i++)
        {
            if (i == profile.Highest)
                continue;

            double[] vertex = vertices[i];
            for (int j = 0; j < dimension; j++)
                centroid[j] += vertex[j];
        }

        // All vertices but the worst are summed, so the divisor is the dimension.
        double sizeFactor = 1.0 / (vertexCount - 1);
        for (int i = 0; i < dimension; i++)
            centroid[i] *= sizeFactor;

        // The vertex with the maximum error.
        double[] maximum = vertices[profile.Highest];

        // Determine the trial point.
        for (int i = 0; i < dimension; i++)
            trial[i] = ((maximum[i] - centroid[i]) * factor) + centroid[i];

        // trial is a shared buffer that the next call overwrites, so a score that keeps a point
        // must copy it.
        double trialError = score(trial);

        // If the new trial has a lower error, replace the current maximum.
        if (trialError < errors[profile.Highest])
        {
            // The values are copied into the existing array, so any reference to this vertex sees
            // them.
            Array.Copy(trial, 0, maximum, 0, dimension);
            errors[profile.Highest] = trialError;
        }

        return trialError;
    }

    /// <summary>
    /// Shrinks the entire simplex toward the lowest vertex.
    /// </summary>
    private static void ShrinkSimplex(
        Profile profile,
        double[][] vertices,
        double[] errors,
        double[] trial,
        Func<double[], double> score)
    {
        int dimension = trial.Length;
        double[] minimum = vertices[profile.Lowest];

        for (int i = 0; i < vertices.Length; i++)
        {
            if (i == profile.Lowest)
                continue;

            double[] vertex = vertices[i];
            for (int j = 0; j < dimension; j++)
                trial[j] = (vertex[j] + minimum[j]) * Shrink;

            errors[i] = score(trial);
            Array.Copy(trial, 0, vertex, 0, dimension);
        }
    }
}
