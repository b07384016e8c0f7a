using System.Windows.Controls;

namespace Evmeto.RunbookStudio.Controls
{
    /// <summary>
    /// Picks one of the application menu's pages; buttons in one panel exclude each other.
    /// </summary>
    public class ApplicationMenuRadioButton : RadioButton
    {
    }
}
