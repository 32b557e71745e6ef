using Microsoft.Extensions.Options;
using Mimebex.XllExpress.Extensibility.Services;
using Mimebex.XllExpress.Services;

namespace Mimebex.PO.Addin.Common;

/// <summary>
/// Product information adapter that wraps the Product static class
/// and implements the IProductInfo interface for dependency injection.
/// </summary>
public class ProductInfo : IProductInfo
{
    private readonly RedirectManagerOptions _redirectOptions;

    /// <summary>
    /// Uses the same "go/" base that ServiceConfiguration gives RedirectManagerOptions.
    /// </summary>
    public ProductInfo()
        : this(new RedirectManagerOptions { BaseUrl = $"{Product.WebsiteUrl}go/" })
    {
    }

    /// <summary>
    /// The container uses this overload with the options configured in ServiceConfiguration.
    /// </summary>
    public ProductInfo(IOptions<RedirectManagerOptions> redirectOptions)
        : this(redirectOptions.Value)
    {
    }

    public ProductInfo(RedirectManagerOptions redirectOptions)
    {
        _redirectOptions = redirectOptions;
    }

    public Version Version => Product.Version;

    public string Name => Product.Name;

    /// <summary>
    /// A slash is added after the result for the function prefix.
    /// </summary>
    public string FunctionHelpUrlBase => _redirectOptions.BuildUrl(RedirectKeys.FunctionPrefix) + "/";
}
