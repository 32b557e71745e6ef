/*
 * Tests for the add-in extension points: function modules that register UDF libraries, how
 * UdfBuilder collects registrations, ribbon and context-menu merging, ribbon schema validation,
 * settings-panel creation, PeekInstance on a service collection, the validation-errors dialog view
 * model and redirect URL building. The private Context, Builders and Registration helpers supply a
 * minimal add-in context, a provider holding every builder, and a named function registration.
 * Each test builds its own objects, so no state is shared between tests.
 */
using System.Linq.Expressions;
using System.Text;
using CommunityToolkit.Mvvm.Messaging;
using ExcelDna.Integration;
using ExcelDna.Registration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Mimebex.Excel.Core;
using Mimebex.XllExpress.Dialogs.Views;
using Mimebex.XllExpress.Extensibility;
using Mimebex.XllExpress.Extensibility.Builders;
using Mimebex.XllExpress.Extensibility.Dialogs;
using Mimebex.XllExpress.Extensibility.Hosting;
using Mimebex.XllExpress.Extensibility.Ribbon;
using Mimebex.XllExpress.Extensibility.Ribbon.Models;
using Mimebex.XllExpress.Extensibility.Services;
using Mimebex.XllExpress.Services;

namespace Mimebex.Tests.XllExpress;

/// <summary>Matched by name, as UdfBuilder scans for it.</summary>
[AttributeUsage(AttributeTargets.Method)]
public sealed class ExcelUDFAttribute : Attribute;

/// <summary>
/// The only type here carrying the marker attribute, so it is the library the module test expects
/// to be found in this assembly.
/// </summary>
public static class SampleUdfs
{
    [ExcelUDF]
    public static double Twice(double x) => 2 * x;
}

public class XllExpressTests
{
    /// <summary>
    /// Minimal add-in context over a given provider. Loggers discard output, and DialogService
    /// throws, so any tested path that reaches for dialogs fails instead of passing silently.
    /// </summary>
    private sealed class Context(IServiceProvider services) : IAddinContext
    {
        public IServiceProvider Services => services;
        public IMessenger Messenger { get; } = new StrongReferenceMessenger();
        public IRibbonItemMetadataProvider MetadataProvider { get; } = new RibbonItemMetadataProvider();
        public IDialogService DialogService => throw new NotSupportedException();
        public ILogger CreateLogger<T>() => NullLogger.Instance;
        public ILogger CreateLogger(Type type) => NullLogger.Instance;
    }

    /// <summary>
    /// Category is the value the first test expects as OverrideCategory. Resolve exposes the
    /// protected GetService so tests can observe its caching.
    /// </summary>
    private sealed class SampleFunctionModule(IAddinContext context) : FunctionModuleBase(context)
    {
        protected override string Category => "PO - Sample";

        public object Resolve<T>() where T : class => GetService<T>();
    }

    /// <summary>
    /// Each builder interface is registered as a ready instance, so the module's contribution leg
    /// and the test share the same UdfBuilder. StringBuilder is transient, so the container returns
    /// a new one on each request; identical results from Resolve can therefore only come from the
    /// module keeping its first resolution.
    /// </summary>
    private static ServiceProvider Builders(UdfBuilder udf) => new ServiceCollection()
        .AddSingleton<IUdfBuilder>(udf)
        .AddSingleton<IRibbonBuilder>(new RibbonBuilder())
        .AddSingleton<IContextMenuBuilder>(new ContextMenuBuilder())
        .AddSingleton<ISettingsPanelBuilder>(new SettingsPanelBuilder())
        .AddSingleton<IMcpToolBuilder>(new McpToolBuilder())
        .AddSingleton<IRibbonItemMetadataProvider>(new RibbonItemMetadataProvider())
        .AddTransient<StringBuilder>()
        .BuildServiceProvider();

    /// <summary>
    /// A constant lambda returning 1.0 with no parameters; the tests only inspect the attribute's
    /// Name.
    /// </summary>
    private static ExcelFunctionRegistration Registration(string name) =>
        new((Expression<Func<double>>)(() => 1.0), new ExcelFunctionAttribute { Name = name }, []);

    [Fact]
    public void FunctionModule_RegistersItsOwnAssemblyUdfTypes_UnderItsCategory_Once()
    {
        var udf = new UdfBuilder();
        using var services = Builders(udf);
        var module = new SampleFunctionModule(new Context(services));

        // Running the leg twice checks that a second run does not add SampleUdfs again;
        // Assert.Single below would fail on a duplicate.
        module.RunContributionLeg(services);
        module.RunContributionLeg(services);

        var entry = Assert.Single(udf.UdfLibrariesWithOptions, e => e.Type == typeof(SampleUdfs));
        Assert.Equal("PO - Sample", entry.Options.OverrideCategory);
        // The test class has no marked methods, so it must not be picked up as a library.
        Assert.DoesNotContain(typeof(XllExpressTests), udf.UdfLibraryTypes);
    }

    [Fact]
    public void ModuleGetService_KeepsTheFirstResolution_AndRefusesWhatIsNotRegistered()
    {
        using var services = Builders(new UdfBuilder());
        var module = new SampleFunctionModule(new Context(services));

        Assert.Same(module.Resolve<StringBuilder>(), module.Resolve<StringBuilder>());
        // Uri was never registered, so resolution throws rather than returning null.
        Assert.Throws<InvalidOperationException>(() => module.Resolve<Uri>());
    }

    /// <summary>
    /// Fails for typeof(string), standing for a broken library. Otherwise it yields one
    /// registration named prefix plus type name, e.g. "PO." + "SampleUdfs" gives "PO.SampleUdfs".
    /// </summary>
    private sealed class Factory : IUdfRegistrationFactory
    {
        public IEnumerable<ExcelFunctionRegistration> CreateRegistrations(Type type, UdfRegistrationOptions options, IServiceProvider sp) =>
            type == typeof(string) ? throw new InvalidOperationException("bad library") : [Registration(options.FunctionPrefix + type.Name)];
    }

    [Fact]
    public void UdfBuilder_SkipsFailingSources_AndLibrariesWithoutAFactory()
    {
        var udf = new UdfBuilder();
        // Four sources, in order: a source that throws, a direct registration, a library the
        // factory rejects, and SampleUdfs with a prefix.
        udf.RegisterRegistrations(_ => throw new InvalidOperationException("bad factory"))
            .RegisterRegistrations(_ => [Registration("PO.Direct")])
            .RegisterUdfLibrary(typeof(string))
            .RegisterUdfLibrary(typeof(SampleUdfs), o => o.FunctionPrefix = "PO.");

        using var bare = new ServiceCollection().BuildServiceProvider();
        using var withFactory = new ServiceCollection().AddSingleton<IUdfRegistrationFactory, Factory>().BuildServiceProvider();

        // With no IUdfRegistrationFactory in the provider, libraries contribute nothing and the
        // throwing source is skipped, leaving only the direct registration.
        Assert.Equal(["PO.Direct"], udf.GetAllRegistrations(bare).Select(r => r.FunctionAttribute.Name));
        // With the factory, the string library throws and is skipped, and SampleUdfs follows the
        // direct entry, so sources keep their registration order.
        Assert.Equal(["PO.Direct", "PO.SampleUdfs"], udf.GetAllRegistrations(withFactory).Select(r => r.FunctionAttribute.Name));
    }

    [Fact]
    public void RibbonBuilder_PlacesGroupsAndButtonsByPosition()
    {
        var tab = new RibbonTab("TabPO", "PO").AddGroup(new RibbonGroup("G1", "One")).AddGroup(new RibbonGroup("G2", "Two"));
        var ui = new RibbonCustomUI().AddTab(tab);
        var builder = new RibbonBuilder();
        // Expected placement: "Last" has no position and is appended; "First" goes to the front;
        // "AfterG1" follows G1; "NoAnchor" names a missing anchor and lands at the end after
        // "Last". "TabNone" matches no tab and is dropped without an error from ApplyTo.
        builder.AddGroupToTab("TabPO", new RibbonGroup("Last", "L"))
            .AddGroupToTab("TabPO", new RibbonGroup("First", "F"), RibbonPosition.AtStart)
            .AddGroupToTab("TabPO", new RibbonGroup("AfterG1", "A"), RibbonPosition.After, "G1")
            .AddGroupToTab("TabPO", new RibbonGroup("NoAnchor", "N"), RibbonPosition.Before, "Missing")
            .AddGroupToTab("TabNone", new RibbonGroup("Lost", "X"))
            .AddButtonToGroup("G2", new RibbonButton("Btn", "Go"));

        builder.ApplyTo(ui);

        Assert.Equal(["First", "G1", "AfterG1", "G2", "Last", "NoAnchor"], tab.Groups.Select(g => g.Id));
        // In the final order, index 3 is G2, the group that receives the button.
        Assert.Equal("Btn", Assert.Single(tab.Groups[3].Items).Id);
        // Before with no anchor id is rejected when the group is added, not later at ApplyTo.
        Assert.Throws<ArgumentException>(() => builder.AddGroupToTab("TabPO", new RibbonGroup("B", "B"), RibbonPosition.Before));
    }

    [Fact]
    public void ContextMenuBuilder_JoinsOneMenuPerIdMso_ItemsBeforeSubmenus()
    {
        var ui = new RibbonCustomUI();
        var builder = new ContextMenuBuilder();
        // The submenu is added before the item, yet the assertion expects the item first. Both
        // ContextMenuCell calls join a single menu, and menus keep first-mention order.
        builder.AddSubmenuToContextMenu("ContextMenuCell", new RibbonMenu("PoMenu", "PO"))
            .AddItemToContextMenu("ContextMenuCell", new RibbonButton("PoInsert", "Insert"))
            .AddItemToContextMenu("ContextMenuRow", new RibbonButton("PoRow", "Row"));

        builder.ApplyTo(ui);

        Assert.Equal(["ContextMenuCell", "ContextMenuRow"], ui.ContextMenus.Select(m => m.IdMso));
        Assert.Equal(["PoInsert", "PoMenu"], ui.ContextMenus[0].Items.Select(i => i.Id));
    }

    /// <summary>
    /// The id is typed xs:ID, so a repeated id breaks the schema even though the XML itself is well
    /// formed.
    /// </summary>
    private const string Schema = """
        <xs:schema xmlns:xs="http://www.w3.org/2001/XMLSchema" targetNamespace="urn:po" xmlns="urn:po" elementFormDefault="qualified">
          <xs:element name="customUI"><xs:complexType><xs:sequence>
            <xs:element name="button" maxOccurs="unbounded"><xs:complexType><xs:attribute name="id" type="xs:ID" use="required" /></xs:complexType></xs:element>
          </xs:sequence></xs:complexType></xs:element>
        </xs:schema>
        """;

    [Fact]
    public void RibbonSchemaValidator_ReportsSchemaErrors_AndParseErrorsWithTheirLine()
    {
        var validator = new RibbonSchemaValidator(new MemoryStream(Encoding.UTF8.GetBytes(Schema)), "urn:po");

        Assert.True(validator.Validate("""<customUI xmlns="urn:po"><button id="a" /><button id="b" /></customUI>""").IsValid);

        var duplicate = validator.Validate("""<customUI xmlns="urn:po"><button id="a" /><button id="a" /></customUI>""");
        Assert.False(duplicate.IsValid);

        var malformed = validator.Validate("<customUI xmlns=\"urn:po\">\n<button id=\"a\"></customUI>");
        var error = Assert.Single(malformed.Messages);
        Assert.Equal(ValidationSeverity.Error, error.Severity);
        Assert.StartsWith("XML parsing error", error.Message);
        Assert.Equal(2, error.LineNumber);
    }

    public sealed class PanelA;

    public sealed class PanelB;

    [Fact]
    public void SettingsPanels_AreMadeInOrder_FromFactoryProviderOrConstructor_SkippingFailures()
    {
        var fromProvider = new PanelA();
        using var services = new ServiceCollection().AddSingleton(fromProvider).BuildServiceProvider();
        var builder = new SettingsPanelBuilder();
        // Orders 30, 10, 15 and 20 sort to: factory string (10), throwing factory (15, skipped),
        // PanelB (20, built by constructor because the provider lacks it), then PanelA (30, the
        // provider's instance). That gives three panels.
        builder.AddPanel<PanelA>(order: 30)
            .AddPanel(_ => "factory", order: 10)
            .AddPanel(_ => throw new InvalidOperationException("broken panel"), order: 15)
            .AddPanel<PanelB>(order: 20);

        var panels = builder.CreatePanels(services).ToList();

        Assert.Equal("factory", panels[0]);
        Assert.IsType<PanelB>(panels[1]);
        Assert.Same(fromProvider, panels[2]);
        Assert.Equal(3, panels.Count);
    }

    [Fact]
    public void PeekInstance_ReadsTheLastInstance_AndRefusesFactories()
    {
        // An empty collection yields null instead of throwing.
        var services = new ServiceCollection();
        Assert.Null(services.PeekInstance<PanelA>());

        var second = new PanelA();
        // With two instance registrations, the last one added is returned.
        services.AddSingleton(new PanelA()).AddSingleton(second);
        Assert.Same(second, services.PeekInstance<PanelA>());

        // A factory registration has no instance to read, so PeekInstance throws rather than
        // invoking it.
        services.AddSingleton(_ => new PanelA());
        Assert.Throws<InvalidOperationException>(() => services.PeekInstance<PanelA>());
    }

    [Fact]
    public void ValidationErrorsDialog_ShowsConflicts_AndOffersOnlyCancelWhenANameIsTaken()
    {
        // 60 characters is long enough to be shortened for display: 47 kept plus "..." gives 50.
        var current = new string('x', 60);
        var result = ValidationResult.WithErrors([
            ValidationError.CellConflict("B2", current, "=PO.RATE(A1)"),
            ValidationError.NameConflict("Rate", "=1", "=2"),
        ]);
        var viewModel = new ValidationErrorsDialogViewModel();
        ButtonResult? closedWith = null;
        // Captures the button result passed on close so the cancel path can be checked.
        viewModel.RequestClose = new DialogCloseListener(r => closedWith = r.Result);

        viewModel.OnDialogOpened(new DialogParameters { { "ValidationResult", result } });

        var cell = viewModel.Errors[0];
        Assert.Equal(("Cell Conflict", "B2"), (cell.TypeDisplay, cell.Location));
        Assert.Equal(new string('x', 47) + "...", cell.CurrentValueDisplay);
        Assert.Equal(("Name Conflict", "Rate", "=1"), (viewModel.Errors[1].TypeDisplay, viewModel.Errors[1].Location, viewModel.Errors[1].CurrentValueFull));
        Assert.True(viewModel.HasCellConflicts && viewModel.HasNameConflicts);
        // A name conflict is present, so inserting anyway is not offered even though cell
        // conflicts exist too.
        Assert.False(viewModel.InsertAnywayCommand.CanExecute(null));

        viewModel.CancelCommand.Execute(null);
        Assert.Equal(ButtonResult.Cancel, closedWith);
    }

    [Fact]
    public void RedirectUrls_JoinTheBaseOnce_AndEscapeQueryParts()
    {
        // The base has a doubled trailing slash, yet the expected URL has one slash before "auth".
        // Query values are escaped: "/" becomes %2F and "&" becomes %26.
        var manager = new RedirectManager("https://portal.example/xll//");
        Assert.Equal("https://portal.example/xll/auth/login?redirect=%2Fadmin%2Fusers&q=a%26b",
            manager.GetUrl("auth/login", ("redirect", "/admin/users"), ("q", "a&b")));

        var options = new RedirectManagerOptions { BaseUrl = "https://portal.example/xll/" };
        // Leading and trailing slashes on the segments are trimmed, so "/auth/" and "login" join
        // as "auth/login".
        Assert.Equal("https://portal.example/xll/auth/login", options.BuildUrl("/auth/", "login"));
    }
}
