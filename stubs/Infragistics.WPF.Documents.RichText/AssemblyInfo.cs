// Stand-in for the control library's rich text document assembly: lets the rich text editor stand-in
// follow changes to a document's nodes.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Infragistics.WPF.Controls.Editors.XamRichTextEditor")]
