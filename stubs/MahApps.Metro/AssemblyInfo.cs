// Stand-in for MahApps.Metro, written from its callers: maps the XAML namespace that the
// windows use onto the controls of this assembly.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]
