using System.Runtime.CompilerServices;
using ExcelDna.Integration;

namespace Mimebex.Tests.Addin;

/// <summary>
/// Excel-DNA tells the add-in where its .xll lies, and the add-in keeps its settings beside it.
/// The test folder stands for it before any test runs: its Settings.json points telemetry and the
/// account server at this machine.
/// </summary>
internal static class HostSettings
{
    [ModuleInitializer]
    internal static void PlaceAddinInTestFolder() =>
        ExcelDnaUtil.XllPath = Path.Combine(AppContext.BaseDirectory, "VelneBex.xll");
}
