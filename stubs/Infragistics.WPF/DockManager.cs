// Stand-in for the control library's docking (namespace Infragistics.Windows.DockManager): XamDockManager
// is a WPF DockPanel that docks its Panes (SplitPanes) at their InitialLocation and fills the rest with its
// content; SplitPane (an ItemsControl of panes), TabGroupPane (a TabControl of ContentPanes), ContentPane
// (a HeaderedContentControl that can be activated) and DocumentContentHost (the document area, which keeps
// the active document pane and raises ActiveDocumentChanged). ExecutingCommand is declared for the view;
// the stand-in has no pane commands (navigator, floating, pinning), so it is not raised.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using Infragistics.Windows.Controls;
using Infragistics.Windows.Controls.Events;

namespace Infragistics.Windows.DockManager
{
    public enum InitialPaneLocation
    {
        DockedLeft,
        DockedRight
    }

    public class XamDockManager : DockPanel
    {
        public static readonly DependencyProperty InitialLocationProperty =
            DependencyProperty.RegisterAttached("InitialLocation", typeof(InitialPaneLocation), typeof(XamDockManager),
                new PropertyMetadata(InitialPaneLocation.DockedLeft, OnInitialLocationChanged));

        public XamDockManager()
        {
            LastChildFill = true;
            var panes = new ObservableCollection<SplitPane>();
            panes.CollectionChanged += (_, e) =>
            {
                if (e.OldItems != null)
                {
                    foreach (SplitPane pane in e.OldItems)
                        Children.Remove(pane);
                }

                if (e.NewItems != null)
                {
                    // Panes go before the content, so the last child (the content) fills the rest.
                    int index = e.NewStartingIndex;
                    foreach (SplitPane pane in e.NewItems)
                    {
                        DockPanel.SetDock(pane, ToDock(GetInitialLocation(pane)));
                        Children.Insert(Math.Min(index++, Children.Count), pane);
                    }
                }
            };
            Panes = panes;
        }

        public ObservableCollection<SplitPane> Panes { get; }

#pragma warning disable CS0067 // raised by pane commands, which the stand-in does not have
        public event EventHandler<ExecutingCommandEventArgs>? ExecutingCommand;
#pragma warning restore CS0067

        public static InitialPaneLocation GetInitialLocation(DependencyObject element)
        {
            return (InitialPaneLocation)element.GetValue(InitialLocationProperty);
        }

        public static void SetInitialLocation(DependencyObject element, InitialPaneLocation value)
        {
            element.SetValue(InitialLocationProperty, value);
        }

        private static void OnInitialLocationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is UIElement element)
                DockPanel.SetDock(element, ToDock((InitialPaneLocation)e.NewValue));
        }

        private static Dock ToDock(InitialPaneLocation location) => location == InitialPaneLocation.DockedRight ? Dock.Right : Dock.Left;
    }

    /// <summary>Panes laid out side by side; Panes are its items.</summary>
    public class SplitPane : ItemsControl
    {
        public ItemCollection Panes => Items;
    }

    /// <summary>Content panes shown as tabs; a pane's tab takes its header and context menu.</summary>
    public class TabGroupPane : TabControl
    {
        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            (SelectedItem as ContentPane)?.Activate(false);
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            if (element is TabItem tab && item is ContentPane pane)
            {
                tab.Header = pane.Header;
                tab.ContextMenu = pane.ContextMenu;
            }
        }
    }

    public class ContentPane : HeaderedContentControl
    {
        /// <summary>Brings the pane forward: selects its tab, focuses it and makes it its document host's active document.</summary>
        public void Activate()
        {
            Activate(true);
        }

        internal void Activate(bool focus)
        {
            DependencyObject? element = this;
            while (element != null)
            {
                DependencyObject? parent = LogicalTreeHelper.GetParent(element) ?? (element is Visual ? VisualTreeHelper.GetParent(element) : null);
                if (parent is TabGroupPane tabGroup)
                    tabGroup.SelectedItem = this;
                if (parent is DocumentContentHost host)
                {
                    host.SetActiveDocument(this);
                    break;
                }

                element = parent;
            }

            if (focus)
                Focus();
        }
    }

    /// <summary>The document area: its Panes (split panes and tab groups of document panes) and the active document.</summary>
    [ContentProperty(nameof(Panes))]
    public class DocumentContentHost : ContentControl
    {
        private readonly LogicalChildCollection<FrameworkElement> _panes;

        public DocumentContentHost()
        {
            _panes = new LogicalChildCollection<FrameworkElement>(AddLogicalChild, RemoveLogicalChild);
            Content = new ItemsControl { ItemsSource = _panes };
        }

        public ObservableCollection<FrameworkElement> Panes => _panes;

        public ContentPane? ActiveDocument { get; private set; }

        public event RoutedPropertyChangedEventHandler<ContentPane>? ActiveDocumentChanged;

        protected override IEnumerator LogicalChildren => _panes.GetEnumerator();

        internal void SetActiveDocument(ContentPane pane)
        {
            if (ReferenceEquals(ActiveDocument, pane))
                return;

            ContentPane? old = ActiveDocument;
            ActiveDocument = pane;
            ActiveDocumentChanged?.Invoke(this, new RoutedPropertyChangedEventArgs<ContentPane>(old!, pane));
        }
    }
}

namespace Infragistics.Windows.Controls.Events
{
    /// <summary>Raised before a control runs one of its commands; Cancel stops it.</summary>
    public class ExecutingCommandEventArgs : EventArgs
    {
        public ExecutingCommandEventArgs(System.Windows.Input.RoutedCommand command)
        {
            Command = command;
        }

        public System.Windows.Input.RoutedCommand Command { get; }

        public bool Cancel { get; set; }
    }
}
