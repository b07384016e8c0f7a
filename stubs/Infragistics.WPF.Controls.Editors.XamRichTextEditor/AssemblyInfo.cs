// Stand-in for the control library's rich text editor assembly: maps the library's XAML namespace to the
// editor's CLR namespace.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.infragistics.com/xaml", "Infragistics.Controls.Editors")]
