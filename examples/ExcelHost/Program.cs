// Does what Excel does for the add-in, and no more: creates VelneBexAddIn, calls AutoOpen as
// Excel-DNA would, lists the modules that started and the worksheet functions registered with the
// Excel-DNA stand-in, calls one function by name with the arguments typed after it, prints what
// comes back, then calls AutoClose.
//   dotnet run --project examples/ExcelHost -- [NAME ARG...]
using System.Globalization;
using ExcelDna.Integration;
using ExcelDna.Registration;
using Mimebex.PO.Addin;
using Mimebex.XllExpress.Hosting;

// Excel-DNA tells the add-in where its .xll lies; the add-in keeps its settings and logs beside it.
ExcelDnaUtil.XllPath = Path.Combine(AppContext.BaseDirectory, "VelneBex.xll");

var addIn = new VelneBexAddIn();
addIn.AutoOpen();

var manager = AddinContext.Current?.ModuleManager;
Console.WriteLine("Modules:");
foreach (var type in addIn.GetModuleTypes())
    Console.WriteLine($"  {type.Name,-28} {manager?.GetModuleState(type).ToString() ?? "not opened"}");
foreach (var error in manager?.LoadResult.Errors ?? [])
    Console.WriteLine($"  failed {error.ModuleId} ({error.Phase}): {error.Exception.Message}");

Console.WriteLine($"Functions ({ExcelRegistration.Registered.Count}):");
foreach (var function in ExcelRegistration.Registered)
    Console.WriteLine($"  {function.Name}({string.Join(", ", function.ArgumentNames)})");

if (args.Length > 0)
{
    var function = ExcelRegistration.Registered.FirstOrDefault(f => string.Equals(f.Name, args[0], StringComparison.OrdinalIgnoreCase));
    if (function is null)
        Console.WriteLine($"{args[0]}: no such function");
    else
        Console.WriteLine($"{function.Name} = {Show(function.Invoke(args.Skip(1).Select(Parse).ToArray()))}");
}

addIn.AutoClose();
return;

// A typed cell value: a number where the text reads as one, else the text.
static object Parse(string text) =>
    double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var number) ? number : text;

static string Show(object? value) => value switch
{
    object[,] grid => string.Join("; ", Enumerable.Range(0, grid.GetLength(0)).Select(r =>
        string.Join(", ", Enumerable.Range(0, grid.GetLength(1)).Select(c => Show(grid[r, c]))))),
    Array array => string.Join(", ", array.Cast<object?>().Select(Show)),
    double number => number.ToString(CultureInfo.InvariantCulture),
    _ => value?.ToString() ?? "(empty)"
};
