namespace Mimebex.XllExpress.Module.Licensing.Contracts;

public enum LicenseGatingMode
{
    /// <summary>
    /// HideUntilLicensed is zero, so an unassigned value means HideUntilLicensed.
    /// </summary>
    HideUntilLicensed = 0,

    EntitlementRequired = 1,
}
