using System.Windows.Controls;

namespace Evmeto.RunbookStudio.Controls
{
    /// <summary>
    /// A tool bar button; its command is bound by the view.
    /// </summary>
    public class SymbolButton : Button
    {
    }
}
