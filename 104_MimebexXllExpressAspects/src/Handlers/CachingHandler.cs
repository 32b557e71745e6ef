using System.Collections;
using System.Collections.Generic;
using ExcelDna.Registration;

namespace Mimebex.XllExpress.Aspects.Handlers;

/// <summary>
/// A caching handler that memoizes function results using UdfMemoizer.
/// </summary>
/// <remarks>
/// Cache lookups happen in OnEntry, so cache hits skip the actual function execution entirely.
/// 
/// The handler supports both regular parameters and array parameters:
/// - Regular parameters: Use UdfMemoizer.Add/TryGet
/// - Array parameters: Use UdfMemoizer.AddWithArrays/TryGetWithArrays which hash array content
/// </remarks>
public sealed class CachingHandler : FunctionExecutionHandler
{
    /// <summary>
    /// Singleton instance of the caching handler.
    /// </summary>
    public static CachingHandler Instance { get; } = new();

    private CachingHandler()
    {
    }

    /// <summary>
    /// Called before function execution. Checks the cache and returns cached value if available.
    /// </summary>
    /// <param name="args">The function execution arguments.</param>
    public override void OnEntry(FunctionExecutionArgs args)
    {
        // Functions with no arguments are never cached; OnSuccess skips them as well.
        if (args.Arguments == null || args.Arguments.Length == 0)
            return;

        // Check if any parameter is an array type that needs array-aware hashing
        bool hasArrayParams = HasArrayParameters(args.Arguments);
        
        bool cacheHit;
        object cachedValue;
        
        if (hasArrayParams)
        {
            cacheHit = UdfMemoizer.TryGetWithArrays(args.FunctionName, args.Arguments, out cachedValue);
        }
        else
        {
            cacheHit = UdfMemoizer.TryGet(args.FunctionName, args.Arguments, out cachedValue);
        }

        // Store the cache state in the tag for use in OnSuccess.
        var context = new CacheContext
        {
            CacheHit = cacheHit,
            UseArrayHashing = hasArrayParams
        };
        // Stored on a miss too. Without this context, OnSuccess does not add the result.
        StoreContext(args, context);

        if (cacheHit)
        {
            args.ReturnValue = cachedValue;
            // Return skips the function call. Inside a composite it also skips later handlers'
            // OnEntry.
            args.FlowBehavior = FlowBehavior.Return;
        }
    }

    /// <summary>
    /// Called after successful function execution. Adds the result to cache if not a cache hit.
    /// </summary>
    /// <param name="args">The function execution arguments.</param>
    public override void OnSuccess(FunctionExecutionArgs args)
    {
        var context = GetContext(args);
        // A missing context means OnEntry returned early, so nothing is stored.
        if (context == null || context.CacheHit)
            return;

        if (args.Arguments == null || args.Arguments.Length == 0)
            return;

        if (context.UseArrayHashing)
        {
            UdfMemoizer.AddWithArrays(args.FunctionName, args.ReturnValue, args.Arguments);
        }
        else
        {
            UdfMemoizer.Add(args.FunctionName, args.ReturnValue, args.Arguments);
        }
    }

    /// <summary>
    /// Determines if any parameter requires array-aware hashing (object[,], object[], or IList&lt;double&gt;).
    /// </summary>
    private static bool HasArrayParameters(object[] args)
    {
        foreach (var arg in args)
        {
            // IList<double> also matches double[].
            if (arg is object[,] || arg is object[] || arg is IList<double>)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Stores handler-specific context in the FunctionExecutionArgs tag.
    /// </summary>
    private static void StoreContext(FunctionExecutionArgs args, CacheContext context)
    {
        // Preserve any existing tag value
        if (args.Tag is Dictionary<string, object> dict)
        {
            // Reuses a dictionary tag so several handlers can keep state side by side.
            dict[CacheContextKey] = context;
        }
        else if (args.Tag == null)
        {
            args.Tag = new Dictionary<string, object> { { CacheContextKey, context } };
        }
        else
        {
            // If there's an existing tag from another handler, wrap it
            var wrapper = new Dictionary<string, object>
            {
                { "_original", args.Tag },
                { CacheContextKey, context }
            };
            // A non-dictionary tag is kept under "_original". Its owner then finds this dictionary
            // in Tag, not its own value.
            args.Tag = wrapper;
        }
    }

    /// <summary>
    /// Retrieves the cache context from the FunctionExecutionArgs tag.
    /// </summary>
    private static CacheContext GetContext(FunctionExecutionArgs args)
    {
        if (args.Tag is Dictionary<string, object> dict && dict.TryGetValue(CacheContextKey, out var ctx))
        {
            return ctx as CacheContext;
        }
        return null;
    }

    private const string CacheContextKey = "CachingHandler.Context";

    private sealed class CacheContext
    {
        public bool CacheHit { get; set; }
        public bool UseArrayHashing { get; set; }
    }
}
