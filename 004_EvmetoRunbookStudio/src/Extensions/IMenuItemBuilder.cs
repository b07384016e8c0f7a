using System.Windows.Input;
using Infragistics;
using Infragistics.Controls.Menus;

namespace Evmeto.RunbookStudio.Extensions
{
    /// <summary>
    /// Interface for a fluent builder of <see cref="XamMenuItem"/>.
    /// </summary>
    public interface IMenuItemBuilder
    {
        /// <summary>
        /// Adds a sub menu to this builder instance.
        /// </summary>
        /// <param name="item">The menu item.</param>
        /// <returns>The current instance</returns>
        IMenuItemBuilder AddMenuItem(XamMenuItem item);

        /// <summary>
        /// Adds a sub menu to this builder instance.
        /// </summary>
        /// <param name="header">The header content.</param>
        /// <returns>The current instance</returns>
        IMenuItemBuilder AddMenuItem(string header);

        /// <summary>
        /// Adds a separator.
        /// </summary>
        /// <returns>The current instance</returns>
        IMenuItemBuilder AddSeparator();

        /// <summary>
        /// Applies the provided <see cref="ICommand"/>.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <returns>The current instance</returns>
        IMenuItemBuilder WithCommand(ICommand command);

        /// <summary>
        /// Applies the provided command parameter.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>The current instance</returns>
        IMenuItemBuilder WithCommandParameter(object value);

        /// <summary>
        /// Shows the icon image at the provided resource path as the menu item's icon.
        /// </summary>
        /// <param name="path">The path of an icon image in this assembly's resources, such as "/Images/Copy_Light_32x32.png", loaded from a pack URI.</param>
        /// <returns>The current instance</returns>
        IMenuItemBuilder WithIcon(string path);

        /// <summary>
        /// Applies a provided input gesture.
        /// </summary>
        /// <param name="value">The text value for the keyboard input gesture.</param>
        /// <returns>The current instance</returns>
        IMenuItemBuilder WithInputGesture(string value);

        /// <summary>
        /// Applies a provided tooltip to the <see cref="XamMenuItem"/>/
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>The current instance</returns>
        IMenuItemBuilder WithToolTip(string value);

        /// <summary>
        /// Clears the build of the current instance.
        /// </summary>
        /// <returns>The current instance</returns>
        IMenuItemBuilder Clear();

        /// <summary>
        /// Causes the <see cref="XamMenuItem.IsEnabled"/> property to be true or false per the flag provided.
        /// </summary>
        /// <param name="value">Flag to indicate whether this item is enabled.</param>
        /// <returns>The current instance</returns>
        IMenuItemBuilder Enabled(bool value = true);
    }
}
