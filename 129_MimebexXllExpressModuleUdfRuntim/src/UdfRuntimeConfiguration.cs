using ExcelDna.Integration;

namespace Mimebex.XllExpress.Module.UdfRuntime;

/// <summary>
/// Configures UDF runtime behavior: exception → Excel error mapping and whether
/// the IntelliSense server should be installed by default.
/// </summary>
public interface IUdfRuntimeConfiguration
{
    /// <summary>
    /// Map exception types to Excel error values. Merged into <c>ErrorMappingHandler.ErrorMap</c>
    /// at OnInitialized. Keys are exception types.
    /// </summary>
    IReadOnlyDictionary<Type, object> ErrorMap { get; }

    /// <summary>
    /// Install the IntelliSense server alongside UDF registration. Default true.
    /// Disable when the host wants to install IntelliSense manually.
    /// </summary>
    bool InstallIntelliSense { get; }
}

/// <summary>
/// Defaults apply only when a host registers an instance: with no registered configuration the
/// module seeds no error mappings but still installs IntelliSense.
/// </summary>
public sealed class UdfRuntimeConfiguration : IUdfRuntimeConfiguration
{
    /// <summary>
    /// Each entry overwrites any existing mapping for the same exception type; an empty map leaves
    /// the built-in mappings unchanged.
    /// </summary>
    public IReadOnlyDictionary<Type, object> ErrorMap { get; init; } = new Dictionary<Type, object>();
    public bool InstallIntelliSense { get; init; } = true;
}
