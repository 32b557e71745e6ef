using System;
using System.IO;
using ExcelDna.Integration;

namespace Mimebex.XllExpress.Services;

/// <summary>
/// Helper class for working with XLL file paths in Excel-DNA addins.
/// </summary>
public static class XllPathHelper
{
    /// <summary>
    /// Computed once on first use. A fallback result is cached too, so a later successful XllPath
    /// lookup does not change it.
    /// </summary>
    private static readonly Lazy<string> _xllDirectory = new(GetXllDirectoryCore);

    /// <summary>
    /// Gets the directory containing the currently loaded XLL file.
    /// This value is cached after the first call for performance.
    /// </summary>
    public static string XllDirectory => _xllDirectory.Value;

    /// <summary>
    /// Gets the full path of the currently loaded XLL file.
    /// </summary>
    public static string XllPath => GetXllPath();

    /// <summary>
    /// Combines paths relative to the XLL directory.
    /// </summary>
    /// <param name="paths">Path segments to combine</param>
    /// <returns>Combined absolute path</returns>
    public static string Combine(params string[] paths)
    {
        // Slot 0 holds the XLL directory and the segments follow. Path.Combine drops earlier parts
        // when a segment is rooted.
        var allPaths = new string[paths.Length + 1];
        allPaths[0] = XllDirectory;
        Array.Copy(paths, 0, allPaths, 1, paths.Length);
        return Path.Combine(allPaths);
    }

    private static string GetXllPath()
    {
        try
        {
            var xllPath = ExcelDnaUtil.XllPath;
            if (!string.IsNullOrEmpty(xllPath))
            {
                return xllPath;
            }
        }
        catch
        {
            // Fall through to default
        }
        // Any failure or empty path yields an empty string rather than an exception.
        return string.Empty;
    }

    private static string GetXllDirectoryCore()
    {
        try
        {
            var xllPath = GetXllPath();
            if (!string.IsNullOrEmpty(xllPath))
            {
                var directory = Path.GetDirectoryName(xllPath);
                // A root path has no directory part and uses the fallback.
                if (!string.IsNullOrEmpty(directory))
                {
                    return directory;
                }
            }
        }
        catch
        {
            // Ignore errors
        }

        // Fallback: the product folder under the user's local application data
        return Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "Team 76 LTD",
            "VelneBex");
    }
}
