/*
 * Offers null-checked extension methods that add items, item lists and separators to a
 * XamContextMenu or a nested XamMenuItem. Each public overload validates its arguments through
 * EnsureThat, which throws on null or empty input, and then forwards the target's Items collection
 * to one private helper. Because of this, a context menu and a submenu are filled the same way.
 * Single-item adds return the new item so sub-items can be hung off it. List and separator adds
 * return the container, so calls can be chained.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;
using EnsureThat;
using Infragistics.Controls.Menus;
using Evmeto.RunbookStudio.Shared.Extensions;

namespace Evmeto.RunbookStudio.Extensions
{
    public static class ContextMenuExtensions
    {
        /// <summary>
        /// The command parameter is optional and may stay null; only the menu, header and command
        /// are required.
        /// </summary>
        public static XamMenuItem AddMenuItem(this XamContextMenu contextMenu, string header, ICommand command, object? commandParameter = null)
        {
            Ensure.Any.IsNotNull(contextMenu);
            Ensure.String.IsNotNullOrEmpty(header);
            Ensure.Any.IsNotNull(command);

            return AddMenuItem(contextMenu.Items, header, command, commandParameter);
        }

        public static XamMenuItem AddMenuItem(this XamContextMenu contextMenu, string header)
        {
            Ensure.Any.IsNotNull(contextMenu);
            Ensure.String.IsNotNullOrEmpty(header);

            return AddMenuItem(contextMenu.Items, header);
        }

        public static XamMenuItem AddMenuItem(this XamMenuItem menuItem, string header, ICommand command, object? commandParameter = null)
        {
            Ensure.Any.IsNotNull(menuItem);
            Ensure.String.IsNotNullOrEmpty(header);
            Ensure.Any.IsNotNull(command);

            return AddMenuItem(menuItem.Items, header, command, commandParameter);
        }

        public static XamMenuItem AddMenuItem(this XamMenuItem menuItem, string header)
        {
            Ensure.Any.IsNotNull(menuItem);
            Ensure.String.IsNotNullOrEmpty(header);

            return AddMenuItem(menuItem.Items, header);
        }

        /// <summary>
        /// Returns the parent item rather than the added items, so further calls continue on the
        /// same submenu.
        /// </summary>
        public static XamMenuItem AddMenuItems(this XamMenuItem menuItem, IEnumerable<XamMenuItem> menuItems)
        {
            Ensure.Any.IsNotNull(menuItem);
            Ensure.Any.IsNotNull(menuItems);

            AddMenuItems(menuItem.Items, menuItems);
            return menuItem;
        }

        public static XamContextMenu AddMenuItems(this XamContextMenu contextMenu, IEnumerable<XamMenuItem> menuItems)
        {
            Ensure.Any.IsNotNull(contextMenu);
            Ensure.Any.IsNotNull(menuItems);

            AddMenuItems(contextMenu.Items, menuItems);
            return contextMenu;
        }

        public static XamContextMenu AddSeparator(this XamContextMenu contextMenu)
        {
            Ensure.Any.IsNotNull(contextMenu);

            AddSeparator(contextMenu.Items);
            return contextMenu;
        }

        public static XamMenuItem AddSeparator(this XamMenuItem menuItem)
        {
            Ensure.Any.IsNotNull(menuItem);

            AddSeparator(menuItem.Items);
            return menuItem;
        }

        /// <summary>
        /// Removes every item, separators included, leaving an empty menu ready to be rebuilt.
        /// </summary>
        public static void Clear(this XamContextMenu contextMenu)
        {
            Ensure.Any.IsNotNull(contextMenu);

            contextMenu.Items.Clear();
        }

        /// <summary>
        /// Header text goes through EscapeUnderscores before it is shown, and the new item carries
        /// no command.
        /// </summary>
        private static XamMenuItem AddMenuItem(ItemCollection itemCollection, string header)
        {
            Ensure.Any.IsNotNull(itemCollection);
            Ensure.String.IsNotNullOrEmpty(header);

            var menuItem = new XamMenuItem
            {
                Header = header.EscapeUnderscores()
            };

            itemCollection.Add(menuItem);

            return menuItem;
        }

        private static XamMenuItem AddMenuItem(ItemCollection itemCollection, string header, ICommand command, object? commandParameter = null)
        {
            Ensure.Any.IsNotNull(itemCollection);
            Ensure.String.IsNotNullOrEmpty(header);
            Ensure.Any.IsNotNull(command);

            var menuItem = new XamMenuItem
            {
                Header = header,
                Command = command,
                CommandParameter = commandParameter
            };

            itemCollection.Add(menuItem);

            return menuItem;
        }

        /// <summary>
        /// Adds items in enumeration order without checking them one by one; the public callers
        /// have already rejected a null sequence.
        /// </summary>
        private static void AddMenuItems(ItemCollection itemCollection, IEnumerable<XamMenuItem> menuItems)
        {
            foreach (var menuItem in menuItems)
            {
                itemCollection.Add(menuItem);
            }
        }

        /// <summary>
        /// Appends a separator every time, even into an empty list or right after another
        /// separator.
        /// </summary>
        private static void AddSeparator(ItemCollection menuItems)
        {
            Ensure.Any.IsNotNull(menuItems);

            menuItems.Add(new XamMenuSeparator());
        }
    }
}
