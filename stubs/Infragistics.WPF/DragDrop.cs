// Stand-in for the control library's drag and drop (namespace Infragistics.DragDrop): an element with a
// DragDropManager.DragSource whose IsDraggable is set starts a WPF drag when the left button is dragged
// over it; when it is dropped in the same application the DragSource raises Drop with the drop target:
// the nearest element under the pointer (itself or an ancestor) that is a UserControl or a XamDiagram.
// While the drag runs, the source's window accepts drops everywhere.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Infragistics.Controls.Charts;

namespace Infragistics.DragDrop
{
    public static class DragDropManager
    {
        public static readonly DependencyProperty DragSourceProperty =
            DependencyProperty.RegisterAttached("DragSource", typeof(DragSource), typeof(DragDropManager),
                new PropertyMetadata(null, OnDragSourceChanged));

        private static readonly DataFormat Format = DataFormats.GetDataFormat(typeof(DragSource).FullName);

        static DragDropManager()
        {
            EventManager.RegisterClassHandler(typeof(UIElement), System.Windows.DragDrop.DropEvent, new DragEventHandler(OnDrop), true);
        }

        public static DragSource? GetDragSource(DependencyObject element)
        {
            return (DragSource?)element.GetValue(DragSourceProperty);
        }

        public static void SetDragSource(DependencyObject element, DragSource? value)
        {
            element.SetValue(DragSourceProperty, value);
        }

        private static void OnDragSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not UIElement element)
                return;

            if (e.OldValue is DragSource oldSource)
                oldSource.Detach();
            if (e.NewValue is DragSource newSource)
                newSource.Attach(element);
        }

        internal static void DoDrag(DragSource source, UIElement element)
        {
            Window? window = Window.GetWindow(element);
            object? allowDrop = window?.ReadLocalValue(UIElement.AllowDropProperty);
            window?.SetCurrentValue(UIElement.AllowDropProperty, true);
            try
            {
                source.IsDropPending = true;
                var data = new DataObject(Format.Name, source);
                System.Windows.DragDrop.DoDragDrop(element, data, DragDropEffects.Copy | DragDropEffects.Move);
            }
            finally
            {
                source.IsDropPending = false;
                if (window != null)
                {
                    if (allowDrop == DependencyProperty.UnsetValue)
                        window.ClearValue(UIElement.AllowDropProperty);
                    else
                        window.SetValue(UIElement.AllowDropProperty, allowDrop);
                }
            }
        }

        private static void OnDrop(object sender, DragEventArgs e)
        {
            if (e.Data.GetData(Format.Name) is not DragSource source || !source.IsDropPending || source.Element == null)
                return;

            source.IsDropPending = false;
            UIElement? target = FindDropTarget(e.OriginalSource as DependencyObject);
            source.RaiseDrop(new DropEventArgs(source.Element, target, e));
        }

        private static UIElement? FindDropTarget(DependencyObject? element)
        {
            while (element != null)
            {
                if (element is UserControl || element is XamDiagram)
                    return (UIElement)element;

                element = element is Visual ? VisualTreeHelper.GetParent(element) ?? LogicalTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
            }

            return null;
        }
    }

    public class DragSource : DependencyObject
    {
        public static readonly DependencyProperty IsDraggableProperty =
            DependencyProperty.Register(nameof(IsDraggable), typeof(bool), typeof(DragSource), new PropertyMetadata(false));

        private Point? _pressedAt;

        public bool IsDraggable
        {
            get => (bool)GetValue(IsDraggableProperty);
            set => SetValue(IsDraggableProperty, value);
        }

        public event EventHandler<DropEventArgs>? Drop;

        internal UIElement? Element { get; private set; }

        internal bool IsDropPending { get; set; }

        internal void Attach(UIElement element)
        {
            Element = element;
            element.PreviewMouseLeftButtonDown += OnMouseDown;
            element.PreviewMouseMove += OnMouseMove;
        }

        internal void Detach()
        {
            if (Element == null)
                return;

            Element.PreviewMouseLeftButtonDown -= OnMouseDown;
            Element.PreviewMouseMove -= OnMouseMove;
            Element = null;
        }

        internal void RaiseDrop(DropEventArgs e)
        {
            Drop?.Invoke(this, e);
        }

        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            _pressedAt = e.GetPosition(Element);
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (Element == null || !IsDraggable || _pressedAt == null || e.LeftButton != MouseButtonState.Pressed)
            {
                _pressedAt = null;
                return;
            }

            Vector moved = e.GetPosition(Element) - _pressedAt.Value;
            if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance &&
                Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
                return;

            _pressedAt = null;
            DragDropManager.DoDrag(this, Element);
        }
    }

    public class DragDropEventArgs : EventArgs
    {
        /// <summary>Template of the cursor shown where a drop is not allowed (not drawn by the stand-in).</summary>
        public DataTemplate? DropNotAllowedCursorTemplate { get; set; }
    }

    public class DropEventArgs : DragDropEventArgs
    {
        private readonly DragEventArgs _drag;

        internal DropEventArgs(UIElement dragSource, UIElement? dropTarget, DragEventArgs drag)
        {
            DragSource = dragSource;
            DropTarget = dropTarget;
            _drag = drag;
        }

        /// <summary>The element that was dragged.</summary>
        public UIElement DragSource { get; }

        /// <summary>The element dropped on; null when it is none that accepts drops.</summary>
        public UIElement? DropTarget { get; }

        /// <summary>The pointer position at the drop, relative to the given element.</summary>
        public Point GetPosition(UIElement relativeTo) => _drag.GetPosition(relativeTo);
    }
}
