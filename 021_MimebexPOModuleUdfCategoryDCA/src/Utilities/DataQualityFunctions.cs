using Mimebex.Excel.Functions.Core;
using Mimebex.Engineering.DCA.Fitting.AnomalyDetection;
using Mimebex.XllExpress.Aspects;

namespace Mimebex.PO.Module.Udf.Category.DCA.Utilities;

/// <summary>
/// Excel UDFs for data quality assurance: anomaly detection flags and
/// data cleaning via interpolation. Exposed as PO.DCA.Data.* functions.
/// </summary>
public static class DataQualityFunctions
{
    /// <summary>
    /// Identifies outlier points using rolling window Z-score analysis.
    /// Points deviating more than nSigma standard deviations from local mean are flagged as outliers.
    /// Returns TRUE/FALSE flags array matching input length.
    /// </summary>
    [ExcelUDF(
        UnicodeName = "PO.DCA.Data.OutlierFlag",
        Description = "Flags outliers using rolling window Z-score analysis. Returns a column, one TRUE or FALSE per data point, in input order: TRUE where the point is an outlier by local statistics.")]
    public static bool[] OutlierFlag(
        [ExcelUDFParameter(UnicodeName = "time", Description = "Time values, strictly increasing.")] double[] time,
        [ExcelUDFParameter(UnicodeName = "rate", Description = "Production rate values.")] double[] rate,
        [ExcelUDFParameter(UnicodeName = "window", Description = "Optional. Rolling window size, at least 3. Omitted: 10.")] double window = 10.0,
        [ExcelUDFParameter(UnicodeName = "nSigma", Description = "Optional. Standard deviations threshold; points beyond it are outliers. Omitted: 3.")] double nSigma = 3.0)
    {
        ValidationHelper.ValidateListCountsMatch(time, rate);
        if (time.Length < 3)
        {
            throw new ArgumentOutOfRangeException(nameof(time), time.Length, "At least 3 data points are required.");
        }
        ValidationHelper.ValidateStrictlyIncreasing(time, nameof(time));

        int windowSize = (int)window;
        if (windowSize < 3)
        {
            throw new ArgumentOutOfRangeException(nameof(window), windowSize, "Window size must be at least 3.");
        }
        if (nSigma <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(nSigma), nSigma, "nSigma must be greater than 0.");
        }

        var detector = new ZScoreDetector(windowSize, nSigma);
        var anomalyResults = detector.DetectAnomalies(time, rate);

        // Convert double[] to bool[] for Excel (points with anomaly > 0 are outliers)
        var result = new bool[anomalyResults.Length];
        for (int i = 0; i < anomalyResults.Length; i++)
        {
            result[i] = anomalyResults[i] > 0.0;
        }
        return result;
    }

    /// <summary>
    /// Cleans production data by interpolating over outlier points.
    /// Returns a cleaned rate array.
    /// </summary>
    [ExcelUDF(
        UnicodeName = "PO.DCA.Data.Clean",
        Description = "Cleans production data by interpolating over outlier points. Returns a column, one rate per data point, in input order, with outliers replaced by interpolated values.")]
    public static double[] Clean(
        [ExcelUDFParameter(UnicodeName = "time", Description = "Time values, strictly increasing.")] double[] time,
        [ExcelUDFParameter(UnicodeName = "rate", Description = "Production rate values.")] double[] rate,
        [ExcelUDFParameter(UnicodeName = "window", Description = "Optional. Rolling window size, at least 3. Omitted: 10.")] double window = 10.0,
        [ExcelUDFParameter(UnicodeName = "nSigma", Description = "Optional. Standard deviations threshold; points beyond it are outliers. Omitted: 3.")] double nSigma = 3.0)
    {
        ValidationHelper.ValidateListCountsMatch(time, rate);
        if (time.Length < 3)
        {
            throw new ArgumentOutOfRangeException(nameof(time), time.Length, "At least 3 data points are required.");
        }
        ValidationHelper.ValidateStrictlyIncreasing(time, nameof(time));

        int windowSize = (int)window;
        if (windowSize < 3)
        {
            throw new ArgumentOutOfRangeException(nameof(window), windowSize, "Window size must be at least 3.");
        }
        if (nSigma <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(nSigma), nSigma, "nSigma must be greater than 0.");
        }

        var (_, cleanedConcentration) = DataCleaner.Clean(time, rate, windowSize, nSigma, DataCleaner.CleanMode.Interpolate);
        return cleanedConcentration;
    }
}
