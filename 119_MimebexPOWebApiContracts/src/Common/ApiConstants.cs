namespace Mimebex.PO.Web.Api.Contracts.Common;

/// <summary>
/// Shared endpoint defaults for API clients.
/// </summary>
public static class ApiConstants
{
    /// <summary>
    /// Production endpoint.
    /// </summary>
    public const string ProductionBaseUrl = "https://portal.example";

    /// <summary>
    /// Development endpoint.
    /// </summary>
    public const string DevelopmentBaseUrl = "https://portal-dev.example";
}
