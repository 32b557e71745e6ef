/*
 * Computes the Laplace-space sandface impedance of a vertical fracture split into 20 equal
 * segments that together span a dimensionless length of 1. Each call integrates K0 once for 40
 * fixed arguments. It then builds the segment influences from those integrals and a precomputed
 * fracture matrix, and solves a linear system for the wellbore pressure, which is multiplied by s.
 * SandfaceImpedance weights the fracture matrix by 2π/Fcd, while UniformPressureImpedance drops
 * it. Both fall back to closed-form asymptotes for very large s, or when the solve gives no finite
 * positive value.
 */
using MathNet.Numerics;
using MathNet.Numerics.Integration;
using MathNet.Numerics.LinearAlgebra.Double;
using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.PTA.FracturedVertical;

/// <summary>
/// Laplace-space fracture-face kernel for a finite-conductivity vertical fracture. The fracture is
/// split into a fixed number of segments whose reservoir influence comes from integrals of K0;
/// the resulting linear system gives the sandface impedance. Outside the range where the system
/// is usable, the early-time bilinear/linear asymptote is returned instead.
/// </summary>
public static class FiniteConductivityKernel
{
    /// <summary>Fixed number of fracture segments.</summary>
    public const int SegmentCount = 20;

    /// <summary>K0 integral saturation onset: beyond this argument the integral of K0 from zero is taken as π/2.</summary>
    private const double K0IntegralSaturation = 20.0;

    /// <summary>Gauss-Legendre order for the K0 integral.</summary>
    internal const int QuadratureOrder = 48;

    /// <summary>Distinct K0 arguments the assembly evaluates.</summary>
    internal static int DistinctArgumentCount => Arguments.Count;

    /// <summary>Assembly abscissa multipliers: k = (2i+1)·SegmentLength/2 for i = 0..39.</summary>
    internal static ReadOnlySpan<double> ArgumentMultipliers => Arguments.Multipliers;

    /// <summary>K0 evaluations per Laplace term.</summary>
    internal static int K0EvaluationCountPerLaplaceTerm => Arguments.Count * QuadratureOrder;

    /// <summary>
    /// This must stay above FractureInfluence and Arguments because static initializers run in
    /// textual order; placed after them, both tables would be built with a length of 0. Twenty
    /// segments of 0.05 span a total length of 1.
    /// </summary>
    private static readonly double SegmentLength = 0.05;

    /// <summary>
    /// The matrix depends only on SegmentLength, so every call shares it and fractureScale weights
    /// it per call.
    /// </summary>
    private static readonly double[,] FractureInfluence = BuildFractureInfluence();

    private static readonly K0ArgumentTable Arguments = K0ArgumentTable.Build();

    /// <summary>
    /// Sandface impedance of a finite-conductivity fracture at Laplace variable <paramref name="s"/>.
    /// Falls back to the early-time asymptote when the K0 integrals saturate or the segment system
    /// does not give a finite positive value.
    /// </summary>
    public static double SandfaceImpedance(double s, double fcd)
    {
        PtaDimensionlessBounds.LaplaceS.Validate(s, nameof(s));
        FracturedVerticalParameters.ValidateFcd(fcd);

        var sqrtS = Math.Sqrt(s);

        if (!(sqrtS > 0.0) || !double.IsFinite(sqrtS))
        {
            return 0.0;
        }

        // The threshold is √s ≥ 400, i.e. s ≥ 160000; larger s skips the linear solve entirely.
        if (sqrtS * SegmentLength >= K0IntegralSaturation)
        {
            return EarlyTimeImpedance(s, sqrtS, fcd);
        }

        // The fracture term weight is 2π/Fcd, so Fcd = π gives 2. Larger Fcd shrinks it toward the
        // uniform-pressure case, where it is 0.
        var psi = SolveImpedance(s, sqrtS, 2.0 * Math.PI / fcd);

        if (IsPhysicalImpedance(psi))
        {
            return psi;
        }

        return EarlyTimeImpedance(s, sqrtS, fcd);
    }

    /// <summary>
    /// Sandface impedance of a uniform-pressure (infinite-conductivity) fracture. Falls back to the
    /// linear-flow asymptote <c>π/(2√s)</c>.
    /// </summary>
    internal static double UniformPressureImpedance(double s)
    {
        PtaDimensionlessBounds.LaplaceS.Validate(s, nameof(s));

        var sqrtS = Math.Sqrt(s);

        if (!(sqrtS > 0.0) || !double.IsFinite(sqrtS))
        {
            return 0.0;
        }

        if (sqrtS * SegmentLength >= K0IntegralSaturation)
        {
            return Math.PI / (2.0 * sqrtS);
        }

        // A zero fracture scale leaves only the reservoir term in every matrix entry.
        var psi = SolveImpedance(s, sqrtS, 0.0);

        if (!IsPhysicalImpedance(psi))
        {
            return Math.PI / (2.0 * sqrtS);
        }

        return psi;
    }

    private static double EarlyTimeImpedance(double s, double sqrtS, double fcd)
    {
        // The larger asymptote wins. Bilinear exceeds linear exactly when s > Fcd²/4, so for Fcd =
        // 10 the bilinear form is returned above s = 25.
        var bilinear = Math.PI / (Math.Sqrt(2.0 * fcd) * Math.Pow(s, 0.25));
        var linear = Math.PI / (2.0 * sqrtS);
        var psi = bilinear > linear ? bilinear : linear;

        if (!double.IsFinite(psi))
        {
            return 0.0;
        }

        return psi;
    }

    /// <summary>
    /// Laplace-space bilinear-flow impedance <c>π/(√(2 Fcd) · s^0.25)</c>.
    /// </summary>
    public static double BilinearLaplaceImpedance(double s, double fcd)
    {
        PtaDimensionlessBounds.LaplaceS.Validate(s, nameof(s));
        FracturedVerticalParameters.ValidateFcd(fcd);

        var psi = Math.PI / (Math.Sqrt(2.0 * fcd) * Math.Pow(s, 0.25));

        if (!double.IsFinite(psi))
        {
            return 0.0;
        }

        return psi;
    }

    private static bool IsPhysicalImpedance(double psi) => double.IsFinite(psi) && psi > 0.0;

    private static double SolveImpedance(double s, double sqrtS, double fractureScale)
    {
        var n = SegmentCount;
        // Unknowns 0..n−1 are segment fluxes and unknown n is the wellbore pressure. Each of the
        // first n rows sets a segment's summed pressure drop equal to that wellbore pressure, and
        // the last row fixes the total flux.
        var matrix = DenseMatrix.Create(n + 1, n + 1, 0.0);
        var rhs = DenseVector.Create(n + 1, 0.0);
        // There are 40 integrals per call, reused by all 400 reservoir entries instead of being
        // recomputed per entry.
        Span<double> integrals = stackalloc double[Arguments.Count];

        for (var i = 0; i < integrals.Length; i++)
        {
            integrals[i] = IntegrateK0FromZero(sqrtS * Arguments.Multipliers[i]);
        }

        for (var row = 0; row < n; row++)
        {
            for (var col = 0; col < n; col++)
            {
                var reservoirTerm = ReservoirInfluence(sqrtS, row, col, integrals);
                matrix[row, col] = -(fractureScale * FractureInfluence[row, col] + reservoirTerm) / s;
            }

            matrix[row, n] = 1.0;
            rhs[row] = 0.0;
        }

        for (var col = 0; col < n; col++)
        {
            matrix[n, col] = 1.0;
        }

        matrix[n, n] = 0.0;
        // The flux sum is fixed at n/2 = 10.
        rhs[n] = n / 2.0;

        try
        {
            // Only the wellbore-pressure component is used; the solver exceptions caught below
            // become NaN so both callers take their fallback.
            var wellborePressure = matrix.Solve(rhs)[n];

            if (!double.IsFinite(wellborePressure) || wellborePressure < 0.0)
            {
                return double.NaN;
            }

            // Multiplying by s turns the Laplace-space wellbore pressure into the impedance.
            var psi = s * wellborePressure;

            return double.IsFinite(psi) ? psi : double.NaN;
        }
        catch (InvalidOperationException)
        {
            return double.NaN;
        }
        catch (ArgumentException)
        {
            return double.NaN;
        }
    }

    private static double ReservoirInfluence(double sqrtS, int observation, int segment, ReadOnlySpan<double> integrals)
    {
        var (outer, inner, self) = SegmentArguments(observation, segment);
        var outerIntegral = integrals[outer];
        var innerIntegral = integrals[inner];
        // The self term uses integral index 0 twice, covering ±SegmentLength/2 around the
        // observation. Otherwise the term is the far-edge integral minus the near-edge one. For
        // observation 3 and segment 5, the distance is 2, giving the integral at 0.125√s minus the
        // integral at 0.075√s.
        var direct = self ? (outerIntegral + innerIntegral) / sqrtS : (outerIntegral - innerIntegral) / sqrtS;

        // For observation 3 and segment 5, the sum is 8, so indices 9 and 8 give arguments 0.475√s
        // and 0.425√s.
        var (imageOuter, imageInner) = ImageArguments(observation, segment);
        var image = (integrals[imageOuter] - integrals[imageInner]) / sqrtS;

        return direct + image;
    }

    internal static (int outer, int inner, bool self) SegmentArguments(int observation, int segment)
    {
        var distance = observation > segment ? observation - segment : segment - observation;

        if (distance == 0)
        {
            return (0, 0, true);
        }

        return (distance, distance - 1, false);
    }

    internal static (int outer, int inner) ImageArguments(int observation, int segment)
    {
        // The largest sum is 19 + 19 = 38, so the outer index reaches 39, the last entry of the
        // 40-entry table.
        var sum = observation + segment;

        return (sum + 1, sum);
    }

    private static double[,] BuildFractureInfluence()
    {
        var n = SegmentCount;
        var lengthSquared = SegmentLength * SegmentLength;
        var influence = new double[n, n];

        for (var row = 0; row < n; row++)
        {
            var observation = row + 1;

            for (var col = 0; col < n; col++)
            {
                var segment = col + 1;

                // With L² = 0.0025, row 3 (1-based) gets 0.00125 and 0.00375 for segments 1 and 2,
                // 0.0059375 on the diagonal, and 0.00625 for each later segment.
                if (segment < observation)
                {
                    influence[row, col] = lengthSquared * (segment - 0.5);
                }
                else if (segment == observation)
                {
                    influence[row, col] = lengthSquared * (observation - 0.625);
                }
                else
                {
                    influence[row, col] = lengthSquared * (observation - 0.5);
                }
            }
        }

        return influence;
    }

    private static double IntegrateK0FromZero(double z)
    {
        if (!(z > 0.0) || !double.IsFinite(z))
        {
            return 0.0;
        }

        // The integral of K0 from zero to infinity is π/2, so arguments of 20 and above take that
        // limit without quadrature.
        if (z >= K0IntegralSaturation)
        {
            return Math.PI / 2.0;
        }

        // Substituting t = v² turns ∫0^z K0(t) dt into 2∫0^√z v·K0(v²) dv, which removes K0's
        // logarithmic singularity at zero. For z = 4 the upper limit is 2.
        var upper = Math.Sqrt(z);
        var half = GaussLegendreRule.Integrate(K0SubstitutedIntegrand, 0.0, upper, QuadratureOrder);

        if (!double.IsFinite(half))
        {
            // If quadrature fails, the result ramps linearly from 0 up to π/2 at z = 20, so z = 10
            // gives π/4.
            return Math.PI / 2.0 * Math.Min(1.0, z / K0IntegralSaturation);
        }

        return 2.0 * half;
    }

    private static double K0SubstitutedIntegrand(double v)
    {
        if (v <= 0.0)
        {
            return 0.0;
        }

        var z = v * v;

        // Arguments this close to zero contribute nothing measurable and would overflow K0.
        if (z < 1.0E-300)
        {
            return 0.0;
        }

        var k0 = SpecialFunctions.BesselK0(z);

        return double.IsFinite(k0) ? v * k0 : 0.0;
    }

    private sealed class K0ArgumentTable
    {
        private K0ArgumentTable(double[] multipliers)
        {
            Multipliers = multipliers;
        }

        public double[] Multipliers { get; }

        public int Count => Multipliers.Length;

        public static K0ArgumentTable Build()
        {
            // A count of 40 covers the largest index ImageArguments produces for 20 segments.
            var count = 40;
            var multipliers = new double[count];

            for (var i = 0; i < count; i++)
            {
                multipliers[i] = (2 * i + 1) * SegmentLength / 2.0;
            }

            return new K0ArgumentTable(multipliers);
        }
    }
}
