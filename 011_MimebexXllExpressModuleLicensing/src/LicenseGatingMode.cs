namespace Mimebex.XllExpress.Module.Licensing.Contracts;

public enum LicenseGatingMode
{
    /// <summary>
    /// Hide is zero, so an unassigned value means Hide.
    /// </summary>
    Hide = 0,

    Disable = 1,
}
