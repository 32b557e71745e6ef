// Stand-in for ActiproSoftware.Shared.Wpf: maps Actipro's XAML namespace URIs for the shared controls
// and the themes to their CLR namespaces.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.actiprosoftware.com/winfx/xaml/shared", "ActiproSoftware.Windows.Controls")]
[assembly: XmlnsDefinition("http://schemas.actiprosoftware.com/winfx/xaml/themes", "ActiproSoftware.Windows.Themes")]
