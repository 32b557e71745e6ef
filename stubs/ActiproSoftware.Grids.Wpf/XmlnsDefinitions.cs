// Stand-in for ActiproSoftware.Grids.Wpf: maps Actipro's grids XAML namespace URI to its CLR namespace.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.actiprosoftware.com/winfx/xaml/grids", "ActiproSoftware.Windows.Controls.Grids")]
