// Stand-in for ActiproSoftware.Bars.Wpf: maps Actipro's bars XAML namespace URI to its CLR namespace.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.actiprosoftware.com/winfx/xaml/bars", "ActiproSoftware.Windows.Controls.Bars")]
