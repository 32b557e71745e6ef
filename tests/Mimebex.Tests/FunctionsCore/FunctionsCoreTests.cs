/*
 * Tests how functions are hosted and called. ModularFunctionHost finds the methods tagged with
 * FnCoreSampleAttribute, and ReflectionCalcFunction binds positional or named arguments to their
 * parameters and converts the results. FunctionService wraps lookup and formula evaluation.
 * ArgumentCleaner, McpValueFormatter, CalcValueFormatter and ExcelUDF coerce, format or describe
 * values. All tests share one static Host; each sample method exercises a single binding or
 * conversion path.
 */
using System.Globalization;
using System.Reflection;
using System.Text.Json;
using System.Xml;
using Mimebex.Calc.Core;
using Mimebex.Excel.Functions.Core;
using Mimebex.Excel.Functions.Core.Services;

namespace Mimebex.Tests.FunctionsCore;

/// <summary>Marks the sample functions below, so the host picks up these and nothing else in the test assembly.</summary>
[AttributeUsage(AttributeTargets.Method)]
public sealed class FnCoreSampleAttribute(string name) : Attribute
{
    public string Name { get; } = name;
}

/// <summary>
/// Nine samples, one per path: a default parameter, a double array, a matrix, a raw object grid,
/// typed scalars, a horizontal spill, a non-double array result, a thrown exception and an error
/// string.
/// </summary>
public static class FnCoreSamples
{
    /// <summary>
    /// The ExcelUDF attribute renames x to "first" in UDF metadata only. Host metadata and error
    /// messages still use "x".
    /// </summary>
    [FnCoreSample("T.Add"), ExcelUDF(UnicodeName = "T.Add")]
    public static double Add([ExcelUDFParameter(UnicodeName = "first")] double x, double y = 10) => x + y;

    [FnCoreSample("T.Sum")]
    public static double Sum(double[] values) => values.Sum();

    [FnCoreSample("T.Echo")]
    public static double[,] Echo(double[,] m) => m;

    /// <summary>
    /// Reports a grid as "rows x columns", any other value as its text, and null as "none".
    /// </summary>
    [FnCoreSample("T.Shape")]
    public static string Shape(object grid) => grid is object[,] g ? $"{g.GetLength(0)}x{g.GetLength(1)}" : grid?.ToString() ?? "none";

    [FnCoreSample("T.Flags")]
    public static string Flags(bool b, int n, string s) => $"{b}|{n}|{s}";

    [FnCoreSample("T.Row"), ExcelUDF(Spill = SpillOrientation.Horizontal)]
    public static double[] Row(double n) => [n, n + 1];

    [FnCoreSample("T.Ints")]
    public static int[] Ints() => [1, 2];

    [FnCoreSample("T.Fail")]
    public static double Fail(double x) => throw new ArgumentOutOfRangeException(nameof(x), "x must be positive");

    [FnCoreSample("T.Na")]
    public static object Na() => "#N/A";
}

public class FunctionsCoreTests
{
    /// <summary>
    /// Built once and shared by all tests. It selects methods by FnCoreSampleAttribute, names them
    /// by the attribute's Name, and files them under "Test".
    /// </summary>
    private static readonly ModularFunctionHost Host = new ModularFunctionHost(
            new ModularFunctionHostOptions(typeof(FnCoreSampleAttribute), a => ((FnCoreSampleAttribute)a).Name))
        .RegisterAssembly(typeof(FnCoreSamples).Assembly, "Test");

    /// <summary>
    /// Calls a function positionally with no workbook context.
    /// </summary>
    private static CalcResult Run(string name, params CalcFunctionArg[] args) =>
        new ReflectionCalcFunction(Host, name).Execute(args, CalcFunctionContext.None);

    private static CalcFunctionArg S(object value) => new CalcFunctionArg.Scalar(value);

    private static JsonElement Json(string json) => JsonDocument.Parse(json).RootElement;

    [Fact]
    public void MissingArguments_UseDefaultsOrEmptyArraysOrFail()
    {
        // y is omitted, so its default 10 applies: 1 + 10 = 11. With a third argument, 1 + 2 = 3.
        Assert.Equal(11.0, Run("T.Add", S(1.0)).Value);
        Assert.Equal(3.0, Run("T.Add", S(1.0), S(2.0), S(99.0)).Value); // extra arguments ignored
        // A Missing argument for an array parameter becomes an empty array, which sums to 0.
        Assert.Equal(0.0, Run("T.Sum", new CalcFunctionArg.Missing()).Value);
        // With no argument at all, the object parameter receives null, giving "none".
        Assert.Equal("none", Run("T.Shape").Value);

        // x has no default and no argument, so the call fails instead of throwing.
        var missing = Run("T.Add");
        Assert.False(missing.Success);
        Assert.Equal("#VALUE!", missing.Error);
        Assert.Equal("invalid_argument", missing.Code);
        Assert.Contains("position 0", missing.Message);
    }

    [Fact]
    public void RangeArguments_FlattenSkippingTextOrFillMatrixWithZero()
    {
        // The cells are a number, non-numeric text, null and numeric text.
        var grid = new object[,] { { 1.0, "x" }, { null!, "4" } };

        // Flattening skips "x" and null and parses "4": 1 + 4 = 5.
        Assert.Equal(5.0, Run("T.Sum", new CalcFunctionArg.Range(grid)).Value);
        var echoed = Assert.IsType<object[,]>(Run("T.Echo", new CalcFunctionArg.Range(grid)).Value);
        // For a matrix parameter every unusable cell becomes 0.0, and "4" still parses to 4.0.
        Assert.Equal(new object[,] { { 1.0, 0.0 }, { 0.0, 4.0 } }, echoed);
        // An object parameter receives the grid as it is.
        Assert.Equal("2x2", Run("T.Shape", new CalcFunctionArg.Range(grid)).Value);
    }

    [Fact]
    public void ScalarConversions_FollowParameterType()
    {
        // Convert.ToInt32 rounds half to even: 2.5 -> 2, 3.5 -> 4.
        Assert.Equal("True|2|7", Run("T.Flags", S(" TRUE "), S(2.5), S(7.0)).Value);
        // 0.0 maps to False, and 3.5 rounds to 4.
        Assert.Equal("False|4|s", Run("T.Flags", S(0.0), S(3.5), S("s")).Value);
        // Numeric text is parsed for a double: 4 + 10 = 14.
        Assert.Equal(14.0, Run("T.Add", S("4")).Value);
    }

    [Fact]
    public void ConversionFailure_NamesParameterAndExpectedType()
    {
        var notNumber = Run("T.Add", S("abc"));
        Assert.Equal("#VALUE!", notNumber.Error);
        // The message names the CLR parameter "x", not the UDF name "first".
        Assert.Equal("Parameter 'x' of 'T.Add' expects a number; got 'abc'.", notNumber.Message);
        Assert.IsType<ArgumentException>(notNumber.Exception);

        Assert.Equal("Parameter 'b' of 'T.Flags' expects TRUE or FALSE; got 'maybe'.",
            Run("T.Flags", S("maybe"), S(1.0), S("s")).Message);
    }

    [Fact]
    public void JsonArguments_BecomeGridsAndUnevenRowsAreReported()
    {
        var fn = new ReflectionCalcFunction(Host, "T.Shape");
        // Binds by parameter name instead of by position.
        CalcResult ByName(object value) => fn.ExecuteByName(new Dictionary<string, object?> { ["grid"] = value }, CalcFunctionContext.None);

        // A nested JSON array becomes a 2x2 grid. A flat JSON array or a flat object[] becomes a
        // single row. Jagged rows are reported as an error.
        Assert.Equal("2x2", ByName(Json("[[1,2],[3,4]]")).Value);
        Assert.Equal("1x2", ByName(Json("[4,5]")).Value);
        Assert.Equal("1x3", ByName(new object[] { 1.0, 2, 3L }).Value);
        Assert.Contains("rows that are not all the same length", ByName(Json("[[1,2],[3]]")).Message);

        var add = new ReflectionCalcFunction(Host, "T.Add");
        // The key "arg0" binds the first parameter by position. The JSON number 5 plus 2 gives 7.
        Assert.Equal(7.0, add.ExecuteByName(new Dictionary<string, object?> { ["arg0"] = Json("5"), ["y"] = 2.0 }, CalcFunctionContext.None).Value);
        // A null value counts as missing, so y falls back to 10: 5 + 10 = 15.
        Assert.Equal(15.0, add.ExecuteByName(new Dictionary<string, object?> { ["x"] = 5.0, ["y"] = null }, CalcFunctionContext.None).Value);
    }

    [Fact]
    public void ArrayResults_AreConvertedAndSpillAsDeclared()
    {
        var row = new ReflectionCalcFunction(Host, "T.Row");
        var rowResult = row.Execute([S(3.0)], CalcFunctionContext.None);
        Assert.Equal(new[] { 3.0, 4.0 }, rowResult.Value);
        Assert.Equal(CalcSpillOrientation.Horizontal, row.VectorSpill);
        // Functions without a Spill setting default to vertical spilling.
        Assert.Equal(CalcSpillOrientation.Vertical, new ReflectionCalcFunction(Host, "T.Add").VectorSpill);

        // An int[] result comes back boxed as object[].
        Assert.Equal(new object[] { 1, 2 }, Assert.IsType<object[]>(Run("T.Ints").Value));
        // An unknown name fails at construction, not at execution.
        Assert.Throws<ArgumentException>(() => new ReflectionCalcFunction(Host, "T.Nope"));
    }

    [Fact]
    public void ErrorsFromFunctions_AreUnwrappedAndErrorStringsStayErrors()
    {
        var thrown = Run("T.Fail", S(-1.0));
        Assert.Equal("#VALUE!", thrown.Error);
        Assert.StartsWith("x must be positive", thrown.Message);
        // The function's own exception type is reported, not a reflection wrapper around it.
        Assert.IsType<ArgumentOutOfRangeException>(thrown.Exception);

        var na = Run("T.Na");
        Assert.False(na.Success);
        // A returned "#N/A" string is treated as an error result, not a value.
        Assert.Equal("#N/A", na.Error);
    }

    [Fact]
    public async Task FunctionService_LooksUpIgnoringCaseAndMapsFailures()
    {
        // FixedEngine answers every formula with "#DIV/0!".
        var service = new FunctionService(Host.ToCalcFunctions(), new FixedEngine());

        // The name matches regardless of case. With y defaulting, 2 + 10 = 12.
        var ok = await service.CalculateFunction("t.ADD", new Dictionary<string, object?> { ["x"] = 2.0 });
        Assert.True(ok.Success);
        Assert.Equal(12.0, ok.Value!.Value);
        Assert.Equal("12", ok.Value.FormattedValue);
        Assert.False(ok.Value.IsArray);

        // An unknown name gives not_found. A blank name, a missing required argument or an empty
        // formula each give invalid_argument.
        Assert.Equal("not_found", (await service.CalculateFunction("T.None", new())).ErrorCode);
        Assert.Equal("invalid_argument", (await service.CalculateFunction(" ", new())).ErrorCode);
        Assert.Equal("invalid_argument", (await service.CalculateFunction("T.Add", new())).ErrorCode);
        Assert.Equal("invalid_argument", (await service.CalculateFormula("")).ErrorCode);

        var formula = await service.CalculateFormula("=X()");
        Assert.False(formula.Success);
        // The engine's "#DIV/0!" value is turned into a failed result with readable error text.
        Assert.Equal("Division by zero", formula.Error);
    }

    [Fact]
    public void ArgumentCleaner_CoercesLooseCells()
    {
        // A JSON number is kept, a JSON string is not, and plain text "3" is parsed.
        Assert.Equal(new[] { 3.0 }, ArgumentCleaner.ToDoubleArray(Json("3")));
        Assert.Empty(ArgumentCleaner.ToDoubleArray(Json("\"3\"")));
        Assert.Equal(new[] { 3.0 }, ArgumentCleaner.ToDoubleArray("3"));
        Assert.Empty(ArgumentCleaner.ToDoubleArray(Missing.Value));
        // true counts as 1.0 and blank text is skipped.
        Assert.Equal(new[] { 1.0, 1.0 }, ArgumentCleaner.ToDoubleArray(new object[] { true, " ", 1.0 }));

        // Cells are read row by row, blank text is skipped, the JSON string is unwrapped and the
        // int is turned into text.
        Assert.Equal(new[] { "a", "b", "2" },
            ArgumentCleaner.ToStringArray(new object[,] { { "a", " " }, { Json("\"b\""), 2 } }));
        Assert.Equal(0, ArgumentCleaner.ToMatrix(null!).Length);
        // null gives an empty matrix, and a scalar gives a 1x1 matrix.
        Assert.Equal(new[,] { { 2.0 } }, ArgumentCleaner.ToMatrix(2.0));
    }

    [Fact]
    public void McpValueFormatter_ReplacesNonFiniteNumbersWithNumError()
    {
        Assert.Equal("#NUM!", McpValueFormatter.FormatValue(double.NaN));
        Assert.Equal("#NUM! The function returned −∞.", McpValueFormatter.NonFiniteScalarError(double.NegativeInfinity));
        // NonFiniteError rejects a finite value.
        Assert.Throws<ArgumentException>(() => McpValueFormatter.NonFiniteError(1.0));

        var finite = new[] { 1.0, 2.0 };
        // An array with only finite values is returned as the same instance.
        Assert.Same(finite, McpValueFormatter.NormalizeForJson(finite));
        Assert.Equal(new object[] { 1.0, "#NUM!" }, McpValueFormatter.NormalizeForJson(new[] { 1.0, double.PositiveInfinity }));

        // A single column or single row is flattened to one dimension, with NaN replaced by
        // "#NUM!". A 2x2 grid becomes a jagged object[][].
        Assert.Equal(new object[] { 1.0, 2.0, 3.0 }, McpValueFormatter.FlattenOrConvert(new object[,] { { 1.0 }, { 2.0 }, { 3.0 } }));
        Assert.Equal(new object[] { 1.0, "#NUM!" }, McpValueFormatter.FlattenOrConvert(new object[,] { { 1.0, double.NaN } }));
        Assert.IsType<object[][]>(McpValueFormatter.FlattenOrConvert(new object[2, 2]));
        // A single column prints as one flat list. Rows of a wider grid are separated by "; ".
        Assert.Equal("[1, 2, 3]", McpValueFormatter.FormatArray2D(new object[,] { { 1.0 }, { 2.0 }, { 3.0 } }));
        Assert.Equal("[[1, 2]; [3, 4]]", McpValueFormatter.FormatArray2D(new object[,] { { 1.0, 2.0 }, { 3.0, 4.0 } }));
    }

    [Fact]
    public void CalcValueFormatter_KeepsSixSignificantDigits()
    {
        // Sets the thread's culture so the decimal separator is ".".
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        // Six significant digits: 3.14159265 becomes 3.14159.
        Assert.Equal("3.14159", CalcValueFormatter.Format(3.14159265));
        Assert.Equal("[1, 2; 3, x]", CalcValueFormatter.Format(new object[,] { { 1.0, 2.0 }, { 3.0, "x" } }));
        Assert.Equal("", CalcValueFormatter.Format(null));
    }

    [Fact]
    public void ExcelUdf_GetFromMethodInfo_FillsNamesAndXmlDescriptions()
    {
        // The provider is a static setting, so the finally block resets it for the other tests.
        ExcelUDF.XmlDocumentationProvider = new XmlDocs();
        try
        {
            var add = ExcelUDF.GetFromMethodInfo(typeof(FnCoreSamples).GetMethod(nameof(FnCoreSamples.Add))!);
            Assert.Equal(("T.Add", "T.Add", ""), (add.FunctionName, add.UnicodeName, add.CategoryName));
            // Whitespace and line breaks inside the summary collapse into single spaces.
            Assert.Equal("Adds two numbers.", add.Description);
            Assert.Equal(new[] { "first", "y" }, add.ExcelUdfParameters.Select(p => p.UnicodeName));
            // The XML param is written under the CLR name "x", which the renamed parameter no longer matches.
            Assert.Equal(new string?[] { null, "Addend." }, add.ExcelUdfParameters.Select(p => p.Description));

            var row = ExcelUDF.GetFromMethodInfo(typeof(FnCoreSamples).GetMethod(nameof(FnCoreSamples.Row))!);
            // Without a UnicodeName, FunctionName is the method name.
            Assert.Equal("Row", row.FunctionName);
            Assert.Equal(SpillOrientation.Horizontal, row.Spill);
        }
        finally
        {
            ExcelUDF.ResetXmlDocumentationProvider();
        }
    }

    [Fact]
    public void Host_RegistersByAttributeAndKeepsFirstCategory()
    {
        // Registering the same assembly under "Other" does not move the functions, so "Test" still
        // holds all nine.
        Host.RegisterAssembly(typeof(FnCoreSamples).Assembly, "Other");

        Assert.Equal(9, Host.GetFunctionsByCategory()["Test"].Count);
        // Host metadata lists CLR parameter names and marks the defaulted y as optional.
        Assert.Equal(new[] { "x", "y" }, Host.GetFunctionMetadata("T.Add")!.Parameters.Select(p => p.Name));
        Assert.True(Host.GetFunctionMetadata("T.Add")!.Parameters[1].IsOptional);
        // The options reject a marker type that is not an Attribute.
        Assert.Throws<ArgumentException>(() => new ModularFunctionHostOptions(typeof(string), _ => null));
    }

    private sealed class FixedEngine : IFormulaCalculationEngine
    {
        public CalcResult Calculate(string formula, CalcWorkbookContext context, CancellationToken ct = default) =>
            CalcResult.FromValue("#DIV/0!");

        public void Dispose() { }
    }

    private sealed class XmlDocs : IXmlDocumentationProvider
    {
        public XmlElement? GetXmlFromMember(MethodInfo methodInfo)
        {
            var doc = new XmlDocument();
            // Returns the same XML for every method. The y parameter appears twice and is padded
            // with spaces, so trimming and keeping the first entry can be checked.
            doc.LoadXml("<member><summary>\n  Adds   two\n numbers.\n</summary><param name=\"x\">Augend.</param><param name=\"y\"> Addend. </param><param name=\"y\">Again.</param></member>");
            return doc.DocumentElement;
        }
    }
}
