/*
 * Keeps a bindable ActiveDocument view model and the active pane of a DocumentContentHost in step.
 * When the host's active pane changes, its content is copied into ActiveDocument. When
 * ActiveDocument is set, the host's pane tree is searched breadth-first for the ContentPane
 * holding that object, and that pane is activated. Copying into ActiveDocument also runs the
 * change callback, so that search finds the pane that is already active.
 */
using System.Windows;
using Infragistics.Windows.DockManager;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using Microsoft.Xaml.Behaviors;

namespace Evmeto.RunbookStudio.Behaviors;

        /// <summary>
        ///     Represents a behavior that allows binding the active document of a DocumentContentHost.
        /// </summary>
        public class DocumentContentHostSelectedDocumentBehavior : Behavior<DocumentContentHost>
        {
            /// <summary>
            /// Registered with BindsTwoWayByDefault, so a plain binding also receives the values
            /// pushed from the host.
            /// </summary>
            public static readonly DependencyProperty ActiveDocumentProperty = DependencyProperty.RegisterAttached("ActiveDocument", typeof(IDocumentViewModel), typeof(DocumentContentHostSelectedDocumentBehavior), new FrameworkPropertyMetadata(default(IDocumentViewModel), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, ActiveDocumentChanged));

            public IDocumentViewModel? ActiveDocument
            {
                get => GetValue(ActiveDocumentProperty) as IDocumentViewModel;

                set => SetValue(ActiveDocumentProperty, value);
            }

            protected override void OnAttached()
            {
                base.OnAttached();

                AssociatedObject.ActiveDocumentChanged += AssociatedObjectOnActiveDocumentChanged;
            }

            protected override void OnDetaching()
            {
                base.OnDetaching();

                AssociatedObject.ActiveDocumentChanged -= AssociatedObjectOnActiveDocumentChanged;
            }

            private static void ActiveDocumentChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
            {
                if (sender is not DocumentContentHostSelectedDocumentBehavior behavior)
                {
                    return;
                }

                var control = behavior.AssociatedObject;

                if (control == null)
                {
                    return;
                }

                // find the next ContentPane that contains the same content
                Queue<object?> searchQueue = new(control.Panes);

                // Split panes and tab groups are expanded into their children; elements of any
                // other type are dropped from the search.
                while (searchQueue.Count != 0)
                {
                    switch (searchQueue.Dequeue())
                    {
                        case SplitPane splitPane:
                            foreach (FrameworkElement pane in splitPane.Panes)
                            {
                                searchQueue.Enqueue(pane);
                            }

                            break;
                        case TabGroupPane tabGroup:
                            foreach (var tab in tabGroup.Items)
                            {
                                searchQueue.Enqueue(tab);
                            }

                            break;

                        case ContentPane contentPane:

                            // Content is compared by reference. A null value matches only a pane
                            // whose Content is null. When no pane matches, the loop ends with
                            // nothing activated.
                            if (contentPane.Content == e.NewValue)
                            {
                                // Skipping an already active pane keeps the round trip from the
                                // host's own change from activating that pane again.
                                if (contentPane != control.ActiveDocument)
                                {
                                    contentPane.Activate();
                                }

                                return;
                            }

                            break;
                    }
                }
            }

            private void AssociatedObjectOnActiveDocumentChanged(object sender, RoutedPropertyChangedEventArgs<ContentPane> routedPropertyChangedEventArgs)
            {
                if (sender is not DocumentContentHost host)
                {
                    return;
                }

                // No active pane, or content that is not an IDocumentViewModel, sets
                // ActiveDocument to null.
                ActiveDocument = host.ActiveDocument?.Content as IDocumentViewModel;
            }
}
