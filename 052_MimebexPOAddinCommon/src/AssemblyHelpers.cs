/*
 * Exposes the XLL's directory as the install directory, and the product version.
 */
namespace Mimebex.PO.Addin.Common;

public static class AssemblyHelpers
{
    public static string GetInstallDirectory() => Mimebex.XllExpress.Services.XllPathHelper.XllDirectory;

    public static Version GetVersion() => Product.Version;
}
