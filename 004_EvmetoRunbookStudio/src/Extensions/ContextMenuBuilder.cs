/*
 * Wraps an Infragistics XamContextMenu in a fluent builder. The outer class adds, finds and clears
 * top-level items. Each add or lookup returns a new MenuItemBuilder around the XamMenuItem, so its
 * command, icon, tooltip and sub-items can be set in one chained expression. A builder holds
 * nothing but its item, so several builders over the same item all edit that item directly. At
 * both levels a separator is added only after a non-separator item.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using EnsureThat;
using Infragistics.Controls.Menus;
using Evmeto.RunbookStudio.Shared.Extensions;

namespace Evmeto.RunbookStudio.Extensions
{
    public sealed class ContextMenuBuilder
    {
        /// <summary>
        /// With no argument a fresh menu is created; passing a menu lets the builder fill one that
        /// already exists.
        /// </summary>
        public ContextMenuBuilder(XamContextMenu? contextMenu = null)
        {
            ContextMenu = contextMenu ?? new XamContextMenu();
        }

        public XamContextMenu ContextMenu { get; }

        /// <summary>
        /// Looks the header up through GetMenuItem and turns a miss into a KeyNotFoundException
        /// carrying the requested name.
        /// </summary>
        public IMenuItemBuilder this[string name] => GetMenuItem(name) ?? throw new KeyNotFoundException(name);

        /// <summary>
        /// Both string overloads end here, so every top-level add appends to the menu and hands
        /// back a builder for the new item.
        /// </summary>
        public IMenuItemBuilder AddMenuitem(XamMenuItem item)
        {
            ContextMenu.Items.Add(item);
            return new MenuItemBuilder(item);
        }

        public IMenuItemBuilder AddMenuItem(string header)
        {
            var item = new XamMenuItem { Header = header.EscapeUnderscores() };
            return AddMenuitem(item);
        }

        public IMenuItemBuilder AddMenuItem(string header, ICommand command)
        {
            var item = new XamMenuItem { Header = header.EscapeUnderscores() };
            return AddMenuitem(item)
                .WithCommand(command);
        }

        public ContextMenuBuilder AddSeparator()
        {
            // Nothing is added when the menu is empty or already ends in a separator, so
            // AddSeparator().AddSeparator() leaves one separator and a menu never opens with one.
            int itemsCount = ContextMenu.Items.Count;
            if (itemsCount != 0 && ContextMenu.Items[itemsCount - 1] is not XamMenuSeparator)
            {
                ContextMenu.Items.Add(new XamMenuSeparator());
            }

            return this;
        }

        public ContextMenuBuilder Clear()
        {
            ContextMenu.Items.Clear();
            return this;
        }

        /// <summary>
        /// Checks only top-level items, skipping separators and nested submenus, and returns the
        /// first XamMenuItem whose Header equals the argument; null means no match.
        /// </summary>
        public IMenuItemBuilder? GetMenuItem(string header)
        {
            foreach (var item in ContextMenu.Items)
            {
                if (item is XamMenuItem xamMenuItem && xamMenuItem.Header.Equals(header))
                {
                    return new MenuItemBuilder(xamMenuItem);
                }
            }

            return null;
        }

        private class MenuItemBuilder : IMenuItemBuilder
        {
            private readonly XamMenuItem _menuItem;

            public MenuItemBuilder(XamMenuItem menuItem)
            {
                _menuItem = menuItem;
            }

            public IMenuItemBuilder AddMenuItem(XamMenuItem item)
            {
                _menuItem.Items.Add(item);
                return new MenuItemBuilder(item);
            }

            public IMenuItemBuilder AddMenuItem(string header)
            {
                // Falls back to an empty header if EscapeUnderscores yields null.
                var item = new XamMenuItem { Header = header.EscapeUnderscores() ?? "" };
                return AddMenuItem(item);
            }

            public IMenuItemBuilder AddSeparator()
            {
                var itemsCount = _menuItem.Items.Count;
                if (itemsCount != 0 && _menuItem.Items[itemsCount - 1] is not XamMenuSeparator)
                {
                    _menuItem.Items.Add(new XamMenuSeparator());
                }

                return this;
            }

            public IMenuItemBuilder Clear()
            {
                _menuItem.Items.Clear();
                return this;
            }

            public IMenuItemBuilder Enabled(bool value = true)
            {
                _menuItem.IsEnabled = value;
                return this;
            }

            public IMenuItemBuilder WithCommand(ICommand command)
            {
                _menuItem.Command = command;
                return this;
            }

            public IMenuItemBuilder WithCommandParameter(object value)
            {
                _menuItem.CommandParameter = value;
                return this;
            }

            public IMenuItemBuilder WithIcon(string path)
            {
                // Builds a WPF pack URI to a resource compiled into the application's assembly,
                // joining the given path after the component segment through
                // EnsureStartsWith("/").
                var imageUri = new Uri("pack://application:,,,/Evmeto.RunbookStudio;component" + path.EnsureStartsWith("/"), UriKind.RelativeOrAbsolute);
                _menuItem.Icon = new Image { Source = new BitmapImage(imageUri) };
                return this;
            }

            public IMenuItemBuilder WithInputGesture(string value)
            {
                _menuItem.InputGestureText = value;
                return this;
            }

            public IMenuItemBuilder WithToolTip(string value)
            {
                _menuItem.ToolTip = value;
                return this;
            }
        }
    }
}
