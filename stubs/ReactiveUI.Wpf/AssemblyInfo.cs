// Stands in for ReactiveUI.WPF's XAML namespace: http://reactiveui.net names the ReactiveUI types.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://reactiveui.net", "ReactiveUI")]
