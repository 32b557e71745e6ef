using Microsoft.Office.Interop.Excel;

namespace Mimebex.Excel.Interop.Services;

/// <summary>
/// <see cref="IExcelApplicationAccessor"/> implementation backed by an
/// <see cref="ExcelApplicationLookup"/> delegate.
/// </summary>
public sealed class DelegateExcelApplicationAccessor : IExcelApplicationAccessor
{
    /// <summary>
    /// The delegate runs on every read of Application, so the value is never cached.
    /// </summary>
    private readonly ExcelApplicationLookup _application;

    /// <summary>
    /// Initialises the accessor with a delegate that returns the current <see cref="Application"/>.
    /// </summary>
    /// <param name="application">Returns null when Excel is not available.</param>
    public DelegateExcelApplicationAccessor(ExcelApplicationLookup application)
    {
        // Rejecting a null delegate here means the getter never needs a check. "Excel not
        // available" is expressed by the delegate returning null.
        _application = application ?? throw new ArgumentNullException(nameof(application));
    }

    /// <summary>
    /// Initialises the accessor with a fixed <see cref="Application"/> instance.
    /// </summary>
    /// <param name="application">The application to return; may be null.</param>
    public DelegateExcelApplicationAccessor(Application? application)
        : this(new ExcelApplicationLookup(() => application))
    {
    }

    /// <inheritdoc />
    public Application? Application => _application();
}
