// Stand-in for the control library's XamRichTextEditor: a WPF RichTextBox that shows a RichTextDocument
// (paragraphs and runs with their colour, size and font) and follows changes to its nodes.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Infragistics.Documents.RichText;

namespace Infragistics.Controls.Editors
{
    public class XamRichTextEditor : RichTextBox
    {
        public static readonly DependencyProperty DocumentProperty =
            DependencyProperty.Register(nameof(Document), typeof(RichTextDocument), typeof(XamRichTextEditor),
                new FrameworkPropertyMetadata(null, OnDocumentChanged));

        /// <summary>The document shown; hides RichTextBox.Document (a FlowDocument), which this editor fills.</summary>
        public new RichTextDocument? Document
        {
            get => (RichTextDocument?)GetValue(DocumentProperty);
            set => SetValue(DocumentProperty, value);
        }

        private static void OnDocumentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var editor = (XamRichTextEditor)d;
            if (e.OldValue is RichTextDocument oldDocument)
                oldDocument.NodesChanged -= editor.OnNodesChanged;
            if (e.NewValue is RichTextDocument newDocument)
                newDocument.NodesChanged += editor.OnNodesChanged;
            editor.ShowDocument();
        }

        private void OnNodesChanged(object? sender, EventArgs e)
        {
            if (Dispatcher.CheckAccess())
                ShowDocument();
            else
                Dispatcher.BeginInvoke(new Action(ShowDocument));
        }

        /// <summary>
        /// This rebuilds the whole FlowDocument on every change and reads only runs inside the
        /// body's top-level nodes. The library's editor also shows other content, such as tables
        /// and images, and writes user edits into the RichTextDocument. Here, typing never reaches
        /// the document and is lost at the next rebuild.
        /// </summary>
        private void ShowDocument()
        {
            var flow = new FlowDocument();
            RichTextDocument? document = Document;
            if (document != null)
            {
                if (document.RootNode.Settings?.Background is ColorInfo background)
                    flow.Background = new SolidColorBrush(background.Color);

                foreach (NodeBase block in document.RootNode.Body.ChildNodes)
                {
                    var paragraph = new Paragraph();
                    foreach (NodeBase inline in block.ChildNodes)
                    {
                        if (inline is RunNode runNode)
                            paragraph.Inlines.Add(CreateRun(runNode));
                    }

                    flow.Blocks.Add(paragraph);
                }
            }

            base.Document = flow;
        }

        private static Run CreateRun(RunNode runNode)
        {
            var run = new Run(runNode.Text);
            CharacterSettings? settings = runNode.Settings;
            if (settings?.Color != null)
                run.Foreground = new SolidColorBrush(settings.Color.Color);
            if (settings?.FontSize is Extent size && size.UnitType == ExtentUnitType.Point)
                run.FontSize = size.Value * 96.0 / 72.0;
            if (!string.IsNullOrEmpty(settings?.FontSettings?.Ascii))
                run.FontFamily = new FontFamily(settings.FontSettings.Ascii);
            return run;
        }
    }
}
