using System.Windows.Controls;

namespace Evmeto.RunbookStudio.Controls
{
    /// <summary>
    /// A command button in the application menu's panels.
    /// </summary>
    public class ApplicationMenuButton : Button
    {
    }
}
