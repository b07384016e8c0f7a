// Stand-in for the control library's XamDiagram on WPF's ItemsControl: it holds its items (DiagramNode
// per item of ItemsSource, DiagramConnection per item of ConnectionsSource, kept in step with the
// sources), the selection, zoom level and visible world rectangle, and converts viewport points to world
// points. Moving a node (Position) raises NodeMoved; the Copy, Cut, Paste, Delete and SelectAll commands
// raise CommandExecuting (Delete then ItemRemoving per selected item, SelectAll selects every item).
// Drawing, hit-testing and drawing connections by mouse are not done, so ItemAdding and the connection
// events are declared for the view but not raised.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Collections;

namespace Infragistics.Controls.Charts
{
    public class XamDiagram : ItemsControl
    {
        public static new readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register(nameof(ItemsSource), typeof(IEnumerable), typeof(XamDiagram),
                new PropertyMetadata(null, OnItemsSourceChanged));

        public static readonly DependencyProperty ConnectionsSourceProperty =
            DependencyProperty.Register(nameof(ConnectionsSource), typeof(IEnumerable), typeof(XamDiagram),
                new PropertyMetadata(null, OnConnectionsSourceChanged));

        public static readonly DependencyProperty ZoomLevelProperty =
            DependencyProperty.Register(nameof(ZoomLevel), typeof(double), typeof(XamDiagram),
                new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, null, CoerceZoomLevel));

        public static readonly DependencyProperty DefaultDragInteractionProperty =
            DependencyProperty.Register(nameof(DefaultDragInteraction), typeof(DiagramDragInteraction), typeof(XamDiagram),
                new PropertyMetadata(DiagramDragInteraction.BoxSelect));

        private const double MinimumZoomLevel = 0.05;

        private readonly SourceMirror _nodes;
        private readonly SourceMirror _connections;
        private Point _windowOrigin;

        public XamDiagram()
        {
            SelectedItems = new SelectedItemsCollection<DiagramItem>(item => item.IsSelected = false);
            _nodes = new SourceMirror(this, data => new DiagramNode { Content = data });
            _connections = new SourceMirror(this, data => new DiagramConnection { Content = data });
            AllowDrop = true;
            foreach (RoutedCommand command in new RoutedCommand[] { ApplicationCommands.Copy, ApplicationCommands.Cut, ApplicationCommands.Paste, ApplicationCommands.Delete, ApplicationCommands.SelectAll })
                CommandBindings.Add(new CommandBinding(command, OnCommandExecuted, (_, e) => e.CanExecute = true));
        }

        /// <summary>Data items shown as nodes; hides ItemsControl.ItemsSource, whose role Items takes here.</summary>
        public new IEnumerable? ItemsSource
        {
            get => (IEnumerable?)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        /// <summary>Data items shown as connections.</summary>
        public IEnumerable? ConnectionsSource
        {
            get => (IEnumerable?)GetValue(ConnectionsSourceProperty);
            set => SetValue(ConnectionsSourceProperty, value);
        }

        public double ZoomLevel
        {
            get => (double)GetValue(ZoomLevelProperty);
            set => SetValue(ZoomLevelProperty, value);
        }

        public DiagramDragInteraction DefaultDragInteraction
        {
            get => (DiagramDragInteraction)GetValue(DefaultDragInteractionProperty);
            set => SetValue(DefaultDragInteractionProperty, value);
        }

        public SelectedItemsCollection<DiagramItem> SelectedItems { get; }

        /// <summary>The control's own area in viewport (device-independent pixel) coordinates.</summary>
        public Rect ViewportRect => new Rect(0, 0, ActualWidth, ActualHeight);

        /// <summary>The part of the diagram's world that the viewport shows.</summary>
        public Rect WindowRect
        {
            get => new Rect(_windowOrigin, new Size(ActualWidth / ZoomLevel, ActualHeight / ZoomLevel));
            set
            {
                _windowOrigin = value.IsEmpty ? new Point() : value.Location;
                if (!value.IsEmpty && value.Width > 0 && ActualWidth > 0)
                    ZoomLevel = ActualWidth / value.Width;
            }
        }

#pragma warning disable CS0067 // raised by drawing with the mouse, which the stand-in does not do
        public event EventHandler<DiagramItemAddingEventArgs>? ItemAdding;

        public event EventHandler<DiagramConnectionConnectingEventArgs>? ConnectionConnecting;

        public event EventHandler<DiagramConnectionConnectedEventArgs>? ConnectionConnected;

        public event EventHandler<DiagramConnectionMovingEventArgs>? ConnectionMoving;
#pragma warning restore CS0067

        public event EventHandler<DiagramItemRemovingEventArgs>? ItemRemoving;

        public event EventHandler<DiagramNodeMovedEventArgs>? NodeMoved;

        public event EventHandler<DiagramCommandExecutingEventArgs>? CommandExecuting;

        public Point ViewportToWorld(Point viewportPoint)
        {
            return new Point(_windowOrigin.X + viewportPoint.X / ZoomLevel, _windowOrigin.Y + viewportPoint.Y / ZoomLevel);
        }

        /// <summary>Zooms and scrolls so that all nodes fit the viewport.</summary>
        public void ScaleToFit()
        {
            Rect bounds = Rect.Empty;
            foreach (DiagramNode node in Items.OfType<DiagramNode>())
                bounds.Union(new Rect(node.Position, new Size(node.ActualWidth, node.ActualHeight)));

            if (bounds.IsEmpty || ActualWidth <= 0 || ActualHeight <= 0)
                return;

            double zoomX = bounds.Width > 0 ? ActualWidth / bounds.Width : double.PositiveInfinity;
            double zoomY = bounds.Height > 0 ? ActualHeight / bounds.Height : double.PositiveInfinity;
            double zoom = Math.Min(zoomX, zoomY);
            ZoomLevel = double.IsInfinity(zoom) ? 1.0 : zoom;
            _windowOrigin = bounds.Location;
        }

        private void OnCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var command = (RoutedCommand)e.Command;
            var executing = new DiagramCommandExecutingEventArgs(command);
            CommandExecuting?.Invoke(this, executing);
            e.Handled = true;
            if (executing.Cancel)
                return;

            // In this stub, Copy, Cut and Paste only raise CommandExecuting and then do nothing
            // more, and only SelectAll and Delete act on the items. The library's XamDiagram
            // copies, cuts and pastes the selected diagram items through these commands.
            if (command == ApplicationCommands.SelectAll)
            {
                foreach (DiagramItem item in Items.OfType<DiagramItem>())
                    item.IsSelected = true;
            }
            else if (command == ApplicationCommands.Delete)
            {
                foreach (DiagramItem item in SelectedItems.ToList())
                {
                    var removing = new DiagramItemRemovingEventArgs(item);
                    ItemRemoving?.Invoke(this, removing);
                    if (!removing.Cancel)
                        RemoveItem(item);
                }
            }
        }

        internal void OnNodeMoved(DiagramNode node)
        {
            NodeMoved?.Invoke(this, new DiagramNodeMovedEventArgs(node));
        }

        internal void AddItem(DiagramItem item)
        {
            item.Diagram = this;
            Items.Add(item);
        }

        internal void RemoveItem(DiagramItem item)
        {
            Items.Remove(item);
            SelectedItems.Remove(item);
            item.Diagram = null;
        }

        private static object CoerceZoomLevel(DependencyObject d, object value)
        {
            double zoom = (double)value;
            return double.IsNaN(zoom) || zoom < MinimumZoomLevel ? MinimumZoomLevel : zoom;
        }

        private static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((XamDiagram)d)._nodes.SetSource((IEnumerable?)e.NewValue);
        }

        private static void OnConnectionsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((XamDiagram)d)._connections.SetSource((IEnumerable?)e.NewValue);
        }

        /// <summary>Keeps one diagram item per data item of a source collection.</summary>
        private sealed class SourceMirror
        {
            private readonly XamDiagram _diagram;
            private readonly Func<object, DiagramItem> _create;
            private readonly List<DiagramItem> _items = new List<DiagramItem>();
            private IEnumerable? _source;

            internal SourceMirror(XamDiagram diagram, Func<object, DiagramItem> create)
            {
                _diagram = diagram;
                _create = create;
            }

            internal void SetSource(IEnumerable? source)
            {
                if (_source is INotifyCollectionChanged oldSource)
                    oldSource.CollectionChanged -= OnSourceChanged;
                _source = source;
                if (_source is INotifyCollectionChanged newSource)
                    newSource.CollectionChanged += OnSourceChanged;
                Reset();
            }

            private void OnSourceChanged(object? sender, NotifyCollectionChangedEventArgs e)
            {
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add when e.NewItems != null:
                        foreach (object data in e.NewItems)
                            Add(data);
                        break;
                    case NotifyCollectionChangedAction.Remove when e.OldItems != null:
                        foreach (object data in e.OldItems)
                            Remove(data);
                        break;
                    case NotifyCollectionChangedAction.Replace when e.OldItems != null && e.NewItems != null:
                        foreach (object data in e.OldItems)
                            Remove(data);
                        foreach (object data in e.NewItems)
                            Add(data);
                        break;
                    case NotifyCollectionChangedAction.Move:
                        break;
                    default:
                        Reset();
                        break;
                }
            }

            private void Reset()
            {
                foreach (DiagramItem item in _items)
                    _diagram.RemoveItem(item);
                _items.Clear();
                if (_source == null)
                    return;
                foreach (object data in _source)
                    Add(data);
            }

            private void Add(object data)
            {
                DiagramItem item = _create(data);
                _items.Add(item);
                _diagram.AddItem(item);
            }

            private void Remove(object data)
            {
                DiagramItem? item = _items.FirstOrDefault(x => Equals(x.Content, data));
                if (item == null)
                    return;
                _items.Remove(item);
                _diagram.RemoveItem(item);
            }
        }
    }

    /// <summary>A node or connection of a diagram; its Content is the data item it stands for.</summary>
    public abstract class DiagramItem : ContentControl
    {
        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register(nameof(IsSelected), typeof(bool), typeof(DiagramItem),
                new PropertyMetadata(false, OnIsSelectedChanged));

        public bool IsSelected
        {
            get => (bool)GetValue(IsSelectedProperty);
            set => SetValue(IsSelectedProperty, value);
        }

        /// <summary>The diagram holding this item; null while it is on none.</summary>
        public XamDiagram? Diagram { get; internal set; }

        private static void OnIsSelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var item = (DiagramItem)d;
            if (item.Diagram == null)
                return;

            if ((bool)e.NewValue)
            {
                if (!item.Diagram.SelectedItems.Contains(item))
                    item.Diagram.SelectedItems.Add(item);
            }
            else
            {
                item.Diagram.SelectedItems.Remove(item);
            }
        }
    }

    public class DiagramNode : DiagramItem
    {
        public static readonly DependencyProperty PositionProperty =
            DependencyProperty.Register(nameof(Position), typeof(Point), typeof(DiagramNode),
                new FrameworkPropertyMetadata(new Point(), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnPositionChanged));

        /// <summary>The node's top-left corner in world coordinates.</summary>
        public Point Position
        {
            get => (Point)GetValue(PositionProperty);
            set => SetValue(PositionProperty, value);
        }

        private static void OnPositionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var node = (DiagramNode)d;
            node.Diagram?.OnNodeMoved(node);
        }
    }

    public class DiagramConnection : DiagramItem
    {
        public DiagramNode? StartNode { get; set; }

        public DiagramNode? EndNode { get; set; }

        /// <summary>Name of the start node's connection point ("Left", "Top", "Right", "Bottom").</summary>
        public string? StartNodeConnectionPointName { get; set; }

        /// <summary>Name of the end node's connection point.</summary>
        public string? EndNodeConnectionPointName { get; set; }
    }

    public enum DiagramConnectionType
    {
        Routed,
        Streamline
    }

    public enum DiagramDragInteraction
    {
        BoxSelect,
        Pan
    }

    /// <summary>Which end of a connection is being dragged.</summary>
    public enum DiagramConnectionHandleType
    {
        From,
        To
    }

    public class DiagramItemAddingEventArgs : EventArgs
    {
        public DiagramItemAddingEventArgs(DiagramItem item)
        {
            Item = item;
        }

        public DiagramItem Item { get; }

        public bool Cancel { get; set; }
    }

    public class DiagramItemRemovingEventArgs : EventArgs
    {
        public DiagramItemRemovingEventArgs(DiagramItem item)
        {
            Item = item;
        }

        public DiagramItem Item { get; }

        public bool Cancel { get; set; }
    }

    public class DiagramConnectionConnectingEventArgs : EventArgs
    {
        public DiagramConnectionConnectingEventArgs(DiagramConnection connection, DiagramConnectionHandleType connectionHandleType)
        {
            Connection = connection;
            ConnectionHandleType = connectionHandleType;
        }

        public DiagramConnection Connection { get; }

        public DiagramConnectionHandleType ConnectionHandleType { get; }

        public bool Cancel { get; set; }
    }

    public class DiagramConnectionConnectedEventArgs : EventArgs
    {
        public DiagramConnectionConnectedEventArgs(DiagramConnection connection, DiagramConnectionHandleType connectionHandleType, DiagramNode? newNode, string? newNodeConnectionPointName)
        {
            Connection = connection;
            ConnectionHandleType = connectionHandleType;
            NewNode = newNode;
            NewNodeConnectionPointName = newNodeConnectionPointName;
        }

        public DiagramConnection Connection { get; }

        public DiagramConnectionHandleType ConnectionHandleType { get; }

        public DiagramNode? NewNode { get; }

        public string? NewNodeConnectionPointName { get; }
    }

    public class DiagramConnectionMovingEventArgs : EventArgs
    {
        public bool Cancel { get; set; }
    }

    public class DiagramNodeMovedEventArgs : EventArgs
    {
        public DiagramNodeMovedEventArgs(DiagramNode node)
        {
            Node = node;
        }

        public DiagramNode Node { get; }
    }

    public class DiagramCommandExecutingEventArgs : EventArgs
    {
        public DiagramCommandExecutingEventArgs(RoutedCommand command)
        {
            Command = command;
        }

        public RoutedCommand Command { get; }

        public bool Cancel { get; set; }
    }
}

namespace Infragistics.Collections
{
    /// <summary>The selected items of a control; clearing it deselects each item.</summary>
    public class SelectedItemsCollection<T> : System.Collections.ObjectModel.ObservableCollection<T>
    {
        private readonly Action<T> _deselect;

        internal SelectedItemsCollection(Action<T> deselect)
        {
            _deselect = deselect;
        }

        protected override void ClearItems()
        {
            List<T> items = this.ToList();
            base.ClearItems();
            foreach (T item in items)
                _deselect(item);
        }
    }
}
