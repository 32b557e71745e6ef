// Stand-in for ActiproSoftware.Docking.Wpf: maps Actipro's docking XAML namespace URI (used by
// DockSitePaneContent.xaml) to its CLR namespace.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.actiprosoftware.com/winfx/xaml/docking", "ActiproSoftware.Windows.Controls.Docking")]
