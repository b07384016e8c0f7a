// Stand-in for the control library's menus: XamMenu, XamMenuItem, XamMenuSeparator and XamContextMenu on
// WPF's Menu, MenuItem, Separator and ContextMenu; ContextMenuService.Manager attaches a ContextMenuManager
// that opens its XamContextMenu on right click (raising Opening first) unless its OpenMode is None.
using System;
using System.Windows;
using System.Windows.Controls;

namespace Infragistics.Controls.Menus
{
    public class XamMenu : Menu
    {
    }

    public class XamMenuItem : MenuItem
    {
    }

    public class XamMenuSeparator : Separator
    {
    }

    public class XamContextMenu : ContextMenu
    {
        /// <summary>Raised before the menu opens, so its items can be built.</summary>
        public event EventHandler<OpeningEventArgs>? Opening;

        internal void RaiseOpening()
        {
            Opening?.Invoke(this, new OpeningEventArgs());
        }
    }

    public class OpeningEventArgs : EventArgs
    {
    }

    /// <summary>
    /// This stub has only None and RightClick. The library's OpenMode also lets the menu open on a
    /// left click.
    /// </summary>
    public enum OpenMode
    {
        None,
        RightClick
    }

    public class ContextMenuManager : DependencyObject
    {
        public static readonly DependencyProperty ContextMenuProperty =
            DependencyProperty.Register(nameof(ContextMenu), typeof(XamContextMenu), typeof(ContextMenuManager),
                new PropertyMetadata(null, OnContextMenuChanged));

        public static readonly DependencyProperty OpenModeProperty =
            DependencyProperty.Register(nameof(OpenMode), typeof(OpenMode), typeof(ContextMenuManager),
                new PropertyMetadata(OpenMode.RightClick));

        private FrameworkElement? _element;

        public XamContextMenu? ContextMenu
        {
            get => (XamContextMenu?)GetValue(ContextMenuProperty);
            set => SetValue(ContextMenuProperty, value);
        }

        public OpenMode OpenMode
        {
            get => (OpenMode)GetValue(OpenModeProperty);
            set => SetValue(OpenModeProperty, value);
        }

        internal void Attach(FrameworkElement element)
        {
            Detach();
            _element = element;
            _element.ContextMenu = ContextMenu;
            _element.ContextMenuOpening += OnContextMenuOpening;
        }

        internal void Detach()
        {
            if (_element == null)
                return;

            _element.ContextMenuOpening -= OnContextMenuOpening;
            if (ReferenceEquals(_element.ContextMenu, ContextMenu))
                _element.ClearValue(FrameworkElement.ContextMenuProperty);
            _element = null;
        }

        private static void OnContextMenuChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var manager = (ContextMenuManager)d;
            if (manager._element != null)
                manager._element.ContextMenu = (XamContextMenu?)e.NewValue;
        }

        private void OnContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            XamContextMenu? menu = ContextMenu;
            if (OpenMode == OpenMode.None || menu == null)
            {
                e.Handled = true;
                return;
            }

            menu.RaiseOpening();
            if (!menu.HasItems)
                e.Handled = true;
        }
    }

    public static class ContextMenuService
    {
        public static readonly DependencyProperty ManagerProperty =
            DependencyProperty.RegisterAttached("Manager", typeof(ContextMenuManager), typeof(ContextMenuService),
                new PropertyMetadata(null, OnManagerChanged));

        public static ContextMenuManager? GetManager(DependencyObject element)
        {
            return (ContextMenuManager?)element.GetValue(ManagerProperty);
        }

        public static void SetManager(DependencyObject element, ContextMenuManager? value)
        {
            element.SetValue(ManagerProperty, value);
        }

        private static void OnManagerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (e.OldValue as ContextMenuManager)?.Detach();
            if (e.NewValue is ContextMenuManager manager && d is FrameworkElement element)
                manager.Attach(element);
        }
    }
}
