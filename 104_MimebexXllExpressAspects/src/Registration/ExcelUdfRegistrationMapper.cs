using System.Linq.Expressions;
using System.Reflection;
using ExcelDna.Integration;
using ExcelDna.Registration;
using Mimebex.Excel.Functions.Core;
using Mimebex.XllExpress.Aspects.Handlers;
using Mimebex.XllExpress.Extensibility.Functions;
using Mimebex.XllExpress.Extensibility.Licensing;

namespace Mimebex.XllExpress.Aspects.Registration;

/// <summary>
/// Builds one Excel-DNA registration per UDF method. The lambda takes Excel-facing arguments,
/// converts them to the method's parameter types, calls the method, boxes or spills the result, and
/// runs only behind the licence gate.
/// </summary>
public class ExcelUdfRegistrationMapper
{
    // Converter methods looked up once per process
    private static readonly MethodInfo _toDoubleArrayMethod = typeof(ExcelArgumentAdapter).GetMethod(nameof(ExcelArgumentAdapter.ToDoubleArray))!;
    private static readonly MethodInfo _toMatrixMethod = typeof(ExcelArgumentAdapter).GetMethod(nameof(ExcelArgumentAdapter.ToMatrix))!;
    private static readonly MethodInfo _toStringArrayMethod = typeof(ExcelArgumentAdapter).GetMethod(nameof(ExcelArgumentAdapter.ToStringArray))!;

    // Optional parameter types that are received as object and resolved to the
    // parameter's declared default when the argument is omitted in Excel.
    private static readonly Dictionary<Type, MethodInfo> OptionalResolvers = new()
    {
        [typeof(double)] = typeof(ExcelArgumentAdapter).GetMethod(nameof(ExcelArgumentAdapter.ToOptionalDouble))!,
        [typeof(bool)] = typeof(ExcelArgumentAdapter).GetMethod(nameof(ExcelArgumentAdapter.ToOptionalBool))!,
        [typeof(string)] = typeof(ExcelArgumentAdapter).GetMethod(nameof(ExcelArgumentAdapter.ToOptionalString))!,
    };
    private static readonly MethodInfo _toSpillMethod = typeof(ExcelArgumentAdapter).GetMethod(nameof(ExcelArgumentAdapter.ToSpill))!;
    private static readonly MethodInfo _toSheetRangeMethod = typeof(ExcelArgumentAdapter).GetMethod(nameof(ExcelArgumentAdapter.ToSheetRange))!;
    private static readonly MethodInfo _observeMethod = typeof(AsyncUdfBridge).GetMethod(nameof(AsyncUdfBridge.Observe))!;

    private readonly string _functionHelpUrlBase;
    private readonly string _categoryPrefix;
    private readonly string _functionPrefix;
    private readonly string _overrideCategory;
    private readonly bool _hideAllFunctions;

    /// <summary>
    /// Creates a new instance of <see cref="ExcelUdfRegistrationMapper"/>.
    /// </summary>
    /// <param name="functionHelpUrlBase">Base URL for function help</param>
    /// <param name="categoryPrefix">Prefix for function categories. Default: "VelneBex"</param>
    /// <param name="functionPrefix">Optional prefix for function names in Excel (e.g., "Lib.DURATION")</param>
    /// <param name="overrideCategory">Optional category name to override all function categories</param>
    /// <param name="hideAllFunctions">Hide all functions from the Excel Formulas wizard</param>
    public ExcelUdfRegistrationMapper(
        string functionHelpUrlBase,
        string categoryPrefix = "VelneBex",
        string functionPrefix = null,
        string overrideCategory = null,
        bool hideAllFunctions = false)
    {
        // The help topic is this base with the lowercased function name appended and no separator
        // added. A base ending in "/" and the function DURATION give base + "duration".
        _functionHelpUrlBase = functionHelpUrlBase ?? throw new ArgumentNullException(nameof(functionHelpUrlBase));
        // A null prefix falls back to the same default as the optional argument. An empty prefix
        // is kept, so categories then start with ".".
        _categoryPrefix = categoryPrefix ?? "VelneBex";
        _functionPrefix = functionPrefix;
        _overrideCategory = overrideCategory;
        _hideAllFunctions = hideAllFunctions;
    }

    public ExcelFunctionRegistration CreateRegistration(ExcelUDF udf, MethodInfo methodInfo)
    {
        ArgumentNullException.ThrowIfNull(udf);
        ArgumentNullException.ThrowIfNull(methodInfo);

        // With prefix "Lib", DURATION registers as "Lib.DURATION". The help topic and the category
        // still use the unprefixed metadata.
        var excelFunctionName = string.IsNullOrEmpty(_functionPrefix)
            ? udf.FunctionName
            : $"{_functionPrefix}.{udf.FunctionName}";

        // Built first because it throws for a horizontal spill on a non-vector return. A
        // misdeclared UDF therefore fails before any logical types are registered for it.
        var lambda = CreateLambdaExpression(methodInfo, udf.Spill, excelFunctionName);

        var isAsyncUdf = IsAsync(methodInfo);
        
        // An override replaces the whole category, prefix included. Otherwise prefix "VelneBex"
        // and category "Dates" give "VelneBex.Dates", and a null category gives
        // "VelneBex.VelneBex".
        var effectiveCategory = !string.IsNullOrEmpty(_overrideCategory)
            ? _overrideCategory
            : $"{_categoryPrefix}.{udf.CategoryName ?? "VelneBex"}";

        // Async functions are never registered as thread-safe.
        var description = new ExcelFunctionAttribute
        {
            Name = excelFunctionName,
            Description = udf.Description ?? string.Empty,
            Category = effectiveCategory,
            IsThreadSafe = udf.IsThreadSafe && !isAsyncUdf,
            IsVolatile = udf.IsVolatile,
            IsMacroType = udf.IsMacro,
            IsHidden = _hideAllFunctions || udf.IsHidden,
            HelpTopic = _functionHelpUrlBase + udf.FunctionName.ToLowerInvariant()
        };

        // ToList runs the lazy iterator once, here. Its entries follow GetParameters order, the
        // same order as the lambda's parameters.
        var parameters = CreateParameterRegistrations(udf, methodInfo).ToList();

        // Register logical parameter types for automatic validation
        // Uses registered function name (with potential prefix) for handler registration
        RegisterLogicalTypes(excelFunctionName, udf);

        var registration = new ExcelFunctionRegistration(lambda, description, parameters);
        // The method's attributes ride along for the handler selector, which looks for [Memoized].
        registration.CustomAttributes.AddRange(methodInfo.GetCustomAttributes(true));
        return registration;
    }

    /// <summary>
    /// Registers parameter logical types with the ParameterValidationHandler.
    /// </summary>
    /// <param name="registeredFunctionName">The actual function name used in Excel registration (with any prefix)</param>
    /// <param name="udf">The UDF metadata containing parameter type information</param>
    private static void RegisterLogicalTypes(string registeredFunctionName, ExcelUDF udf)
    {
        // A UDF without parameter metadata registers nothing for validation.
        if (udf.ExcelUdfParameters == null || udf.ExcelUdfParameters.Count == 0)
            return;

        // Null entries are kept so that index i still lines up with the i-th argument.
        var logicalTypes = udf.ExcelUdfParameters.Select(p => p?.LogicalType).ToArray();

        // Only register if there's at least one non-null type
        if (logicalTypes.Any(t => t != null))
        {
            // Keyed by the registered, possibly prefixed, name. Lookups must use that same name.
            ParameterValidationHandler.Register(registeredFunctionName, logicalTypes);
        }
    }

    /// <summary>
    /// The optional-parameter types for which a missing argument is resolved to the parameter's default.
    /// </summary>
    public static IReadOnlyCollection<Type> OptionalParameterTypes => OptionalResolvers.Keys;

    /// <summary>
    /// The name a parameter is registered with in Excel: <c>name</c> for a required parameter,
    /// or <c>[name]</c> for an optional one.
    /// </summary>
    public static string RegisteredName(ParameterInfo parameter, string name) =>
        parameter.HasDefaultValue ? $"[{name}]" : name;

    /// <summary>
    /// The name passed to an optional parameter's resolver: the parameter's
    /// <see cref="ExcelUDFParameter.UnicodeName"/>, falling back to its own identifier.
    /// </summary>
    private static string OptionalName(ParameterInfo parameter) =>
        parameter.GetCustomAttribute<ExcelUDFParameter>()?.UnicodeName ?? parameter.Name;

    /// <summary>
    /// Only exactly IObservable&lt;object&gt; counts as async. Any other observable or task type is
    /// boxed as a plain return value.
    /// </summary>
    public static bool IsAsync(MethodInfo methodInfo) =>
        methodInfo.ReturnType == typeof(IObservable<object>);

    private static LambdaExpression CreateLambdaExpression(
        MethodInfo methodInfo,
        SpillOrientation spill,
        string functionName)
    {
        var udfParameters = methodInfo.GetParameters();

        var parameterExpressions = new ParameterExpression[udfParameters.Length];
        var convertedParameters = new Expression[udfParameters.Length];
        // These are the boxed Excel-facing values, not the converted ones. They are used only as
        // the async bridge's argument array.
        var originalParameters = new Expression[udfParameters.Length]; // Preserve original types for boxing
        var preCallVariables = new List<ParameterExpression>();
        var preCallAssignments = new List<Expression>();

        for (int i = 0; i < udfParameters.Length; i++)
        {
            var param = udfParameters[i];

            var paramType = param.ParameterType;
            if (paramType == typeof(SheetRange))
            {
                // The range reference is received as object and converted to a
                // SheetRange local before the method call.

                // object parameter
                var rangeParam = Expression.Parameter(typeof(object), param.Name);

                // capture a `SheetRange` local assigned from the object param
                // via the adapter.
                var rangeVariable = Expression.Variable(typeof(SheetRange), $"{param.Name}Range");
                preCallVariables.Add(rangeVariable);
                preCallAssignments.Add(
                    Expression.Assign(
                        rangeVariable,
                        Expression.Call(_toSheetRangeMethod, rangeParam)));

                parameterExpressions[i] = rangeParam;
                convertedParameters[i] = rangeVariable;
                // For a range, the bridge gets the range's Values rather than the reference. This
                // reads the local, so it is valid only after the pre-call assignment has run.
                originalParameters[i] = Expression.Convert(
                    Expression.Property(rangeVariable, nameof(SheetRange.Values)),
                    typeof(object));
            }
            else if (paramType == typeof(double[]))
            {
                var objParam = Expression.Parameter(typeof(object), param.Name);
                parameterExpressions[i] = objParam;
                convertedParameters[i] = Expression.Call(_toDoubleArrayMethod, objParam);
            }
            else if (paramType == typeof(double[,]))
            {
                var objParam = Expression.Parameter(typeof(object), param.Name);
                parameterExpressions[i] = objParam;
                convertedParameters[i] = Expression.Call(_toMatrixMethod, objParam);
            }
            else if (paramType == typeof(string[]))
            {
                var objParam = Expression.Parameter(typeof(object), param.Name);
                parameterExpressions[i] = objParam;
                convertedParameters[i] = Expression.Call(_toStringArrayMethod, objParam);
            }
            else if (param.HasDefaultValue && OptionalResolvers.TryGetValue(paramType, out var optionalResolver))
            {
                // An optional parameter is received as object and passed through its resolver
                // together with the declared default value and the parameter's name.
                var objParam = Expression.Parameter(typeof(object), param.Name);
                parameterExpressions[i] = objParam;
                // The constant is typed as the parameter, so the resolver's default argument
                // receives the declared default unchanged, including a null string.
                var defaultValueConstant = Expression.Constant(param.DefaultValue, paramType);
                convertedParameters[i] = Expression.Call(optionalResolver, objParam, defaultValueConstant, Expression.Constant(OptionalName(param)));
            }
            else
            {
                // Parameter already has the correct type
                var typedParam = Expression.Parameter(paramType, param.Name);
                parameterExpressions[i] = typedParam;
                convertedParameters[i] = typedParam; // No conversion needed
            }
            
            if (paramType == typeof(SheetRange))
            {
                // Already captured above via preCallVariables; leave originalParameters set
                // to Values-as-object.
                continue;
            }

            // Converted parameters are object-typed here, so the raw Excel argument is boxed, not
            // the converted array.
            originalParameters[i] = Expression.Convert(parameterExpressions[i], typeof(object));
        }
        
        // Call the method
        var call = Expression.Call(null, methodInfo, convertedParameters);
        
        // Horizontal spill is only valid for a 1-D array return

        if (spill == SpillOrientation.Horizontal && !IsSpillableVector(methodInfo.ReturnType))
        {
            // Thrown while building the registration, so the mistake shows at add-in load rather
            // than on first calculation.
            throw new InvalidOperationException(
                $"UDF '{methodInfo.DeclaringType?.Name}.{methodInfo.Name}' declares " +
                $"Spill = {SpillOrientation.Horizontal} but returns {methodInfo.ReturnType.Name}. " +
                "Spill orientation applies only to a 1-D array return — a rank-2 array already carries " +
                "its own shape, and a scalar has none. Remove the Spill declaration, or return a vector.");
        }

        // Convert return value to match Excel expectations
        Expression lambdaBody;
        // Checked before the async case. An IObservable<object> return is not typeof(object), so
        // it still reaches the async branch.
        if (methodInfo.ReturnType == typeof(object))
        {
            // Method already returns object, no conversion needed
            lambdaBody = call;
        }
        else if (IsAsync(methodInfo))
        {
            // Route the call through the async bridge with the function name,
            // the boxed arguments and a factory that produces the observable.

            // Pack the call's arguments into an `object[]`.
            var argsExpression = Expression.NewArrayInit(typeof(object), originalParameters);

            // `() => target(p0, p1, ...)` — nested lambda has no parameters;
            // the outer params are captured automatically.
            var factoryLambda = Expression.Lambda<Func<IObservable<object>>>(call);

            // The method is not called while building this expression. It runs only when the
            // factory delegate is invoked.
            lambdaBody = Expression.Call(
                _observeMethod,
                Expression.Constant(functionName),
                argsExpression,
                factoryLambda);
        }
        else if (IsSpillableVector(methodInfo.ReturnType))
        {
            // Only rank-1 arrays reach here, so GetElementType is non-null. The declared
            // orientation, Vertical included, is passed to ToSpill.
            var elementType = methodInfo.ReturnType.GetElementType();
            var spillExpression = Expression.Call(
                _toSpillMethod.MakeGenericMethod(elementType!),
                call,
                Expression.Constant(spill, typeof(SpillOrientation)));
            lambdaBody = Expression.Convert(spillExpression, typeof(object));
        }
        else
        {
            // For all other return types, just box the value
            lambdaBody = Expression.Convert(call, typeof(object));
        }
        
        // Wrap in a block declaring the pre-call variables if any were created
        // (SheetRange conversion currently).
        if (preCallVariables.Count > 0)
        {
            // Assignments precede the body so the SheetRange locals are set before the call and
            // the argument array read them. The block sits inside the gate's true branch, so no
            // conversion runs when unlicensed.
            var blockExpressions = new List<Expression>();
            blockExpressions.AddRange(preCallAssignments);
            blockExpressions.Add(lambdaBody);
            lambdaBody = Expression.Block(typeof(object), preCallVariables, blockExpressions);
        }

        // Only run the function when the license gate is enabled; otherwise return a message.
        var isEnabledGate = Expression.Field(null, typeof(LicenseGate), nameof(LicenseGate.IsEnabled));
        // The static field is read on every call, not at registration. An unlicensed call, async
        // ones included, returns this text as the cell value.
        var gateCondition = Expression.Condition(
            isEnabledGate,
            lambdaBody,
            Expression.Constant("License required for this function", typeof(object)));

        // Parameter order must match the ExcelParameterRegistrations; both follow GetParameters
        // order.
        return Expression.Lambda(gateCondition, parameterExpressions);
    }

    /// <summary>
    /// A jagged array such as double[][] is rank 1 and so counts as a vector.
    /// </summary>
    private static bool IsSpillableVector(Type returnType) =>
        returnType.IsArray && returnType.GetArrayRank() == 1;

    private static IEnumerable<ExcelParameterRegistration> CreateParameterRegistrations(ExcelUDF udf, MethodInfo methodInfo)
    {
        var methodParams = methodInfo.GetParameters();

        for (int i = 0; i < methodParams.Length; i++)
        {
            var methodParam = methodParams[i];
            // If there are fewer metadata entries than method parameters, the remaining parameters
            // get their own name and an empty description.
            var udfParam = udf.ExcelUdfParameters?.ElementAtOrDefault(i);

            var paramDescription = new ExcelArgumentAttribute
            {
                Name = RegisteredName(methodParam, udfParam?.UnicodeName ?? methodParam.Name),
                Description = udfParam?.Description ?? string.Empty,
                AllowReference = methodParam.ParameterType == typeof(SheetRange)
            };

            yield return new ExcelParameterRegistration(paramDescription);
        }
    }
}
