// Stand-in for Excel-DNA's function execution handlers (ExcelDna.Registration), which no registry
// here serves; Excel cannot run here. A handler chosen for a function wraps every call of it:
// OnEntry before the body (Return there skips the body), OnSuccess after a normal return,
// OnException when the body or a handler throws (Return there makes ReturnValue the result
// instead of rethrowing), and OnExit always, last.
using System.Linq.Expressions;
using System.Reflection;

namespace ExcelDna.Registration;

public enum FlowBehavior
{
    Default,
    Return,
}

public interface IFunctionExecutionHandler
{
    void OnEntry(FunctionExecutionArgs args);

    void OnSuccess(FunctionExecutionArgs args);

    void OnException(FunctionExecutionArgs args);

    void OnExit(FunctionExecutionArgs args);
}

/// <summary>A handler that does nothing at any point until a derived class overrides it.</summary>
public abstract class FunctionExecutionHandler : IFunctionExecutionHandler
{
    public virtual void OnEntry(FunctionExecutionArgs args)
    {
    }

    public virtual void OnSuccess(FunctionExecutionArgs args)
    {
    }

    public virtual void OnException(FunctionExecutionArgs args)
    {
    }

    public virtual void OnExit(FunctionExecutionArgs args)
    {
    }
}

/// <summary>One call of a function, as the handlers see it.</summary>
public class FunctionExecutionArgs
{
    public FunctionExecutionArgs(string functionName, object[] arguments)
    {
        FunctionName = functionName;
        Arguments = arguments;
    }

    public string FunctionName { get; }

    public object[] Arguments { get; }

    public object ReturnValue { get; set; }

    public Exception Exception { get; set; }

    public FlowBehavior FlowBehavior { get; set; }

    /// <summary>Free for the handlers to pass state between the points of one call.</summary>
    public object Tag { get; set; }
}

/// <summary>Marks a method that chooses the execution handler for a function.</summary>
[AttributeUsage(AttributeTargets.Method)]
public class ExcelFunctionExecutionHandlerSelectorAttribute : Attribute
{
}

public class FunctionExecutionConfiguration
{
    internal List<Func<IExcelFunctionInfo, IFunctionExecutionHandler>> HandlerSelectors { get; } = [];

    /// <summary>Adds a selector; a selector answering null adds no handler to that function.</summary>
    public FunctionExecutionConfiguration AddFunctionExecutionHandler(Func<IExcelFunctionInfo, IFunctionExecutionHandler> handlerSelector)
    {
        HandlerSelectors.Add(handlerSelector ?? throw new ArgumentNullException(nameof(handlerSelector)));
        return this;
    }
}

public static class FunctionExecutionRegistration
{
    private static readonly MethodInfo ExecuteMethod =
        typeof(FunctionExecutionRegistration).GetMethod(nameof(Execute), BindingFlags.NonPublic | BindingFlags.Static)!;

    /// <summary>
    /// Wraps each registration's lambda in the handlers its selectors choose; the handler of the
    /// first selector is the outermost.
    /// </summary>
    public static IEnumerable<ExcelFunctionRegistration> ProcessFunctionExecutionHandlers(
        IEnumerable<ExcelFunctionRegistration> registrations,
        FunctionExecutionConfiguration executionConfig)
    {
        var processed = registrations.ToList();
        foreach (var registration in processed)
        {
            var handlers = executionConfig.HandlerSelectors
                .Select(select => select(registration))
                .Where(handler => handler is not null)
                .Reverse();
            foreach (var handler in handlers)
            {
                registration.FunctionLambda = Wrap(registration.FunctionLambda, handler, registration.Name);
            }
        }

        return processed;
    }

    // (p0, p1, ...) => (T)Execute(handler, name, new object[] { p0, p1, ... }, () => (object)inner(p0, p1, ...))
    private static LambdaExpression Wrap(LambdaExpression inner, IFunctionExecutionHandler handler, string functionName)
    {
        var parameters = inner.Parameters.Select(p => Expression.Parameter(p.Type, p.Name)).ToArray();
        var arguments = Expression.NewArrayInit(typeof(object), parameters.Select(p => Expression.Convert(p, typeof(object))));
        var body = Expression.Lambda<Func<object>>(Expression.Convert(Expression.Invoke(inner, parameters), typeof(object)));
        Expression call = Expression.Call(
            ExecuteMethod,
            Expression.Constant(handler, typeof(IFunctionExecutionHandler)),
            Expression.Constant(functionName),
            arguments,
            body);
        if (inner.ReturnType != typeof(object))
        {
            call = Expression.Convert(call, inner.ReturnType);
        }

        return Expression.Lambda(call, inner.Name, parameters);
    }

    private static object Execute(IFunctionExecutionHandler handler, string functionName, object[] arguments, Func<object> body)
    {
        var args = new FunctionExecutionArgs(functionName, arguments);
        try
        {
            handler.OnEntry(args);
            if (args.FlowBehavior == FlowBehavior.Return)
            {
                return args.ReturnValue;
            }

            args.ReturnValue = body();
            handler.OnSuccess(args);
            return args.ReturnValue;
        }
        catch (Exception ex)
        {
            args.Exception = ex;
            handler.OnException(args);
            if (args.FlowBehavior == FlowBehavior.Return)
            {
                return args.ReturnValue;
            }

            throw;
        }
        finally
        {
            handler.OnExit(args);
        }
    }
}
