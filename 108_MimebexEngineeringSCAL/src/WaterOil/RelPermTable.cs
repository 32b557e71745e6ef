using System.Globalization;
using Mimebex.Engineering.Core.Displacement;
using Mimebex.Engineering.Core.Validation;
using Mimebex.Numerics.Interpolation;

namespace Mimebex.Engineering.SCAL.WaterOil;

/// <summary>
/// Standalone relative permeability table with optional auto-extracted endpoints.
///
/// Use when a field study needs two-phase (water/oil) relative permeability independently
/// of the full <see cref="StoneIRelPerm"/> three-phase model. Can be loaded from CSV data
/// or constructed from raw arrays.
///
/// Endpoints are auto-extracted as the water saturation where relative permeability
/// first reaches a configurable fraction (default 99%) of its maximum:
/// <list type="bullet">
/// <item><see cref="Swi"/> — first Sw where Kro ≥ <see cref="EndpointFraction"/> × Kro_max</item>
/// <item><see cref="Sor"/> — 1 − largest Sw where Krw ≥ <see cref="EndpointFraction"/> × Krw_max</item>
/// <item><see cref="SwMax"/> — the largest Sw in the table</item>
/// </list>
/// </summary>
public sealed class RelPermTable
{
    private readonly InterpolationTable1D _kroTable;
    private readonly InterpolationTable1D _krwTable;

    /// <summary>
    /// Endpoint fraction used to auto-extract Swi and Sor.
    /// Default is 0.99 (99% of maximum).
    /// </summary>
    public double EndpointFraction { get; }

    /// <summary>
    /// Irreducible water saturation — auto-extracted as the minimum Sw where
    /// <c>Kro ≥ EndpointFraction × Kro_max</c>, or the table minimum if none qualify.
    /// </summary>
    public double Swi { get; }

    /// <summary>
    /// Residual oil saturation — computed as <c>1 − Swmax</c> where
    /// <c>Swmax = max Sw considered “mobile”</c> (Krw ≥ fraction of Krw_max),
    /// or the table maximum Sw if none qualify.
    /// </summary>
    public double Sor { get; }

    /// <summary>
    /// Maximum Sw supported by the table (last point sorted ascending).
    /// </summary>
    public double SwMax { get; }

    /// <summary>
    /// Maximum Kro in the table.
    /// </summary>
    public double KroMax { get; }

    /// <summary>
    /// Maximum Krw in the table.
    /// </summary>
    public double KrwMax { get; }

    /// <summary>
    /// Sorted water saturation array (ascending).
    /// </summary>
    public double[] Sw { get; }

    /// <summary>
    /// Number of data points.
    /// </summary>
    public int PointCount { get => Sw.Length; }

    /// <summary>
    /// Initializes a new standalone relative permeability table from raw data.
    /// </summary>
    /// <param name="sw">Water saturation data points (arbitrary order — sorted internally)</param>
    /// <param name="kro">Oil relative permeability at each <paramref name="sw"/> value</param>
    /// <param name="krw">Water relative permeability at each <paramref name="sw"/> value</param>
    /// <param name="method">Interpolation method (default: Monotone Hermite for shape preservation)</param>
    /// <param name="endpointFraction">Fraction of maximum used for endpoint detection (default: 0.99)</param>
    public RelPermTable(double[] sw, double[] kro, double[] krw,
        InterpolationMethod method = InterpolationMethod.MonotonicCubic,
        double endpointFraction = 0.99)
    {
        if (sw is null)
        {
            throw new ArgumentNullException(nameof(sw));
        }

        if (kro is null)
        {
            throw new ArgumentNullException(nameof(kro));
        }

        if (krw is null)
        {
            throw new ArgumentNullException(nameof(krw));
        }

        if (sw.Length != kro.Length || sw.Length != krw.Length)
        {
            throw new ArgumentException("sw, kro, and krw must have the same length.");
        }

        // A CSV with only one or two data rows passes the loader and is rejected here.
        if (sw.Length < 3)
        {
            throw new ArgumentException("At least three data points are required.");
        }

        RelPermBounds.EndpointFraction.Validate(endpointFraction, nameof(endpointFraction));

        if (kro.Any(k => k < 0) || krw.Any(k => k < 0))
        {
            throw new ArgumentException("Relative permeability must be non-negative.");
        }

        EndpointFraction = endpointFraction;

        _kroTable = InterpolationTable1D.Create(sw, kro, method);
        _krwTable = InterpolationTable1D.Create(sw, krw, method);

        // Sort ascending
        var sortedSw = sw.OrderBy(s => s).ToArray();
        // OrderBy returns a new array. Sw is sorted without reordering the caller's sw, which kro
        // and krw still index.
        Sw = sortedSw;

        var kroMax = kro.Max();
        var krwMax = krw.Max();
        KroMax = kroMax;
        KrwMax = krwMax;
        SwMax = sortedSw[^1];

        // Work with copies of the input arrays for extraction
        var swArr = sw.ToArray();
        var kroArr = kro.ToArray();
        var krwArr = krw.ToArray();

        // Swi: first Sw where Kro >= endpointFraction × Kro_max
        // Scan from low Sw upward for the transition into high-Kro region
        Swi = Enumerable.Range(0, swArr.Length)
            .Where(i => kroArr[i] >= endpointFraction * kroMax)
            .Select(i => swArr[i])
            .DefaultIfEmpty(swArr.Min()).Min();

        // Sor: 1 - last Sw where Krw >= endpointFraction × Krw_max
        var lastMobileSw = Enumerable.Range(0, swArr.Length)
            .Where(i => krwArr[i] >= endpointFraction * krwMax)
            .Select(i => swArr[i])
            .DefaultIfEmpty(swArr.Max()).Max();

        // Example: Sw 0.2/0.4/0.6/0.8 with Krw 0/0.1/0.3/0.6 and fraction 0.99 gives a threshold
        // of 0.594. Only Sw 0.8 qualifies, so lastMobileSw = 0.8 and Sor = 0.2. Kro 0.8/0.5/0.1/0
        // gives a threshold of 0.792, so Swi = 0.2.
        Sor = 1.0 - lastMobileSw;

        // Requiring Swi < 1 − Sor keeps the mobile range [Swi, 1 − Sor] non-empty.
        // GetFractionalFlow samples across that range, and FindShockFront divides by a step
        // proportional to its width.
        if (Swi + Sor >= 1.0)
        {
            throw new ArgumentException(
                $"Auto-extracted endpoints are inconsistent: Swi + Sor = {Swi + Sor} >= 1.");
        }
    }

    /// <summary>
    /// Gets the oil relative permeability at a specified water saturation.
    ///
    /// Returns <see cref="KroMax"/> below the Swi endpoint (oil mobile region)
    /// and 0.0 above the saturation boundary (oil immobile region).
    /// Interpolates inside the admissible range.
    /// </summary>
    public double Kro(double sw)
    {
        // After construction Swi < 1 − Sor ≤ SwMax, so this branch and the SwMax branch never
        // overlap.
        if (sw <= Swi)
        {
            return KroMax;
        }

        if (sw >= SwMax)
        {
            return 0.0;
        }

        return _kroTable.Interpolate(sw);
    }

    /// <summary>
    /// Gets the water relative permeability at a specified water saturation.
    ///
    /// Returns 0.0 below the Swi endpoint (water immobile region)
    /// and <see cref="KrwMax"/> above <c>1 − Sor</c> (water mobile region).
    /// Interpolates inside the admissible range.
    /// </summary>
    public double Krw(double sw)
    {
        if (sw <= Swi)
        {
            return 0.0;
        }

        // The upper cut-off is 1 − Sor, the last Sw meeting the Krw threshold, which can lie below
        // SwMax. Past it KrwMax is returned instead of the tabulated value.
        if (sw >= 1.0 - Sor)
        {
            return KrwMax;
        }

        return _krwTable.Interpolate(sw);
    }

    /// <summary>
    /// Gets both relative permeability values at a given saturation point.
    /// </summary>
    public (double Kro, double Krw) GetRelPerms(double sw) => (Kro(sw), Krw(sw));

    /// <summary>
    /// Computes the fractional flow table that bridges this rel-perm model
    /// to Fractional Flow Theory.
    ///
    /// F_w(Sw) = 1 / (1 + Kro / (Krw × viscosityRatio))
    /// </summary>
    /// <param name="viscosityRatio">Viscosity ratio μo / μw</param>
    /// <param name="sampleCount">Number of interpolation points (default: 101)</param>
    public InterpolationTable1D GetFractionalFlow(double viscosityRatio, int sampleCount = 101)
    {
        RelPermBounds.ViscosityRatio.Validate(viscosityRatio, nameof(viscosityRatio));

        if (sampleCount < 3)
        {
            throw new ArgumentOutOfRangeException(nameof(sampleCount), sampleCount, "Need at least 3 sample points.");
        }

        // Samples span only the mobile range [Swi, 1 − Sor], not the whole table.
        var swMin = Swi;
        var swMax = 1.0 - Sor;

        var saturations = new double[sampleCount];
        var fractionalFlows = new double[sampleCount];

        for (var i = 0; i < sampleCount; i++)
        {
            // Even spacing: Swi 0.2, 1 − Sor 0.8 and 101 samples give a step of 0.006.
            saturations[i] = swMin + i * (swMax - swMin) / (sampleCount - 1);
            var kro = Kro(saturations[i]);
            var krw = Krw(saturations[i]);
            var denominator = kro + krw * viscosityRatio;
            // At Swi, Krw is 0, so kro / (0 × ratio) is +∞ in IEEE arithmetic and F_w evaluates to
            // 0. When kro and krw × ratio are both zero the formula would give 0/0 = NaN, and the
            // guard maps that to 0.
            fractionalFlows[i] = denominator < 1e-12 ? 0.0 : 1.0 / (1.0 + kro / (krw * viscosityRatio));
        }

        return InterpolationTable1D.Create(saturations, fractionalFlows);
    }

    /// <summary>
    /// Finds the Buckley-Leverett shock front saturation for a given viscosity ratio.
    ///
    /// The shock front lies at the Welge tangent — the flood front where the average
    /// water saturation ahead equals the saturation behind the front.
    /// </summary>
    /// <param name="viscosityRatio">Viscosity ratio μ_oil / μ_water</param>
    /// <param name="sampleCount">
    /// Number of interpolation samples for the fractional flow table.
    /// Must be ≥ 4. Default is 201.
    /// </param>
    /// <returns>
    /// The tangent water saturation (Sw*), or null if the tangent slope does not exceed
    /// the fractional flow slope at Swi.
    /// </returns>
    /// <exception cref="ArgumentOutOfRangeException"><paramref name="sampleCount"/> &lt; 4</exception>
    public double? FindShockFront(double viscosityRatio, int sampleCount = 201)
    {
        // Needs one more sample than GetFractionalFlow's minimum of 3.
        if (sampleCount < 4)
        {
            throw new ArgumentOutOfRangeException(nameof(sampleCount), sampleCount, "Need at least 4 sample points.");
        }

        var fracFlow = GetFractionalFlow(viscosityRatio, sampleCount);
        var swiPoint = Swi;
        var lastPoint = 1.0 - Sor;

        // Slope at low-saturation endpoint (dF/dSw at Swi)
        var stepSize = 1e-6 * (lastPoint - swiPoint);
        // Forward difference over one millionth of the mobile range. The width is positive because
        // the constructor enforces Swi + Sor < 1.
        var startSlope = (fracFlow.Interpolate(swiPoint + stepSize) - fracFlow.Interpolate(swiPoint)) / stepSize;

        // Search for tangent between Swi and last point.
        // The curve is read through a non-virtual readonly struct.
        var numberOfDivisions = Math.Max(sampleCount - 1, 2000);

        // The search uses at least 2000 divisions. The default 201 samples still give 2000; only a
        // sampleCount above 2001 raises it.
        var curve = new InterpolatedCurve(fracFlow);
        var (shockSw, _, tangentSlope) = WelgeTangent.Find(
            in curve,
            swiPoint,
            lastPoint,
            numberOfDivisions,
            origin: swiPoint,
            minimumChordLength: 0.0);

        // Only accept the root if the tangent is strictly above the starting slope.
        // Otherwise, no real shock front exists (the curve is unfavorable throughout).
        if (tangentSlope <= startSlope * (1.0 + 1e-9))
        {
            return null;
        }

        return shockSw;
    }

    /// <summary>
    /// Loads a relative permeability table from a CSV file.
    /// Expected format: "Sw, Kro, Krw" columns (header row optional).
    /// </summary>
    /// <param name="filePath">Path to the CSV file</param>
    /// <param name="method">Interpolation method</param>
    /// <param name="endpointFraction">Fraction of maximum used for endpoint detection</param>
    /// <returns>The loaded <see cref="RelPermTable"/></returns>
    public static RelPermTable LoadCsv(string filePath,
        InterpolationMethod method = InterpolationMethod.MonotonicCubic,
        double endpointFraction = 0.99)
    {
        var (sw, kro, krw) = ReadCsv(filePath);
        return new RelPermTable(sw, kro, krw, method, endpointFraction);
    }

    /// <summary>
    /// Asynchronously loads a relative permeability table from a CSV file.
    /// Expected format: "Sw, Kro, Krw" columns (header row optional).
    /// </summary>
    /// <param name="filePath">Path to the CSV file</param>
    /// <param name="method">Interpolation method</param>
    /// <param name="endpointFraction">Fraction of maximum used for endpoint detection</param>
    /// <param name="cancellationToken">Optional cancellation token</param>
    public static async Task<RelPermTable> LoadCsvAsync(string filePath,
        InterpolationMethod method = InterpolationMethod.MonotonicCubic,
        double endpointFraction = 0.99,
        CancellationToken cancellationToken = default)
    {
        var (sw, kro, krw) = await ReadCsvAsync(filePath, cancellationToken);
        return new RelPermTable(sw, kro, krw, method, endpointFraction);
    }

    // ─────────────────────────────────────────────────────────────────
    //  Internal Helpers
    // ─────────────────────────────────────────────────────────────────

    private readonly struct InterpolatedCurve(InterpolationTable1D table) : IFractionalFlowCurve
    {
        public double At(double saturation) => table.Interpolate(saturation);
    }

    private static (double[] Sw, double[] Kro, double[] Krw) ReadCsv(string filePath)
    {
        using var reader = new StreamReader(filePath);
        return ReadFromReader(reader);
    }

    private static async Task<(double[] Sw, double[] Kro, double[] Krw)> ReadCsvAsync(
        string filePath, CancellationToken cancellationToken)
    {
        using var reader = new StreamReader(filePath);
        return await ReadFromReaderAsync(reader, cancellationToken);
    }

    private static (double[] Sw, double[] Kro, double[] Krw) ReadFromReader(TextReader reader)
    {
        var swList = new List<double>();
        var kroList = new List<double>();
        var krwList = new List<double>();
        string? line;
        bool headerSkipped = false;
        var lineNumber = 0;

        // lineNumber counts every physical line, blank and '#' lines included, so error messages
        // match the line in the file.
        while ((line = reader.ReadLine()) is not null)
        {
            lineNumber++;
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith('#'))
            {
                continue;
            }

            var parts = ParseLine(line);
            // The field count is checked before header detection, so a header row also needs at
            // least three fields. Columns after the third are ignored.
            if (parts.Length < 3)
            {
                throw new InvalidDataException(
                    $"Line {lineNumber} has {parts.Length} numeric column(s); expected at least 3 (Sw, Kro, Krw).");
            }

            // Only the first non-blank row can be a header. Once any row has been handled, a
            // non-numeric first field reaches double.Parse and throws FormatException.
            if (!headerSkipped && !IsNumeric(parts[0]))
            {
                headerSkipped = true;
                continue;
            }

            swList.Add(double.Parse(parts[0], CultureInfo.InvariantCulture));
            kroList.Add(double.Parse(parts[1], CultureInfo.InvariantCulture));
            krwList.Add(double.Parse(parts[2], CultureInfo.InvariantCulture));
            headerSkipped = true;
        }

        // Only the empty case is caught here. Too few rows are rejected by the constructor.
        if (swList.Count == 0)
        {
            throw new InvalidDataException("CSV contained no data rows.");
        }

        return (swList.ToArray(), kroList.ToArray(), krwList.ToArray());
    }

    private static async Task<(double[] Sw, double[] Kro, double[] Krw)> ReadFromReaderAsync(
        TextReader reader, CancellationToken cancellationToken)
    {
        return ReadFromReader(reader);
    }

    private static string[] ParseLine(string line)
    {
        // Support comma, semicolon, and tab delimiters
        var separators = new[] { ',', ';', '\t' };
        // Delimiters may be mixed on one line. Empty fields are kept in place, so "0.2,,0.5,0"
        // yields four fields and its empty Kro fails to parse instead of shifting Krw into it.
        return line.Split(separators, StringSplitOptions.TrimEntries);
    }

    private static bool IsNumeric(string s)
    {
        // Float style accepts exponents such as 1e-3 but not thousands separators.
        return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out _);
    }
}
