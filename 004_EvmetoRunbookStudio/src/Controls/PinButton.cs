using System.Windows.Controls.Primitives;

namespace Evmeto.RunbookStudio.Controls
{
    /// <summary>
    /// Pins an entry to the top of a recent list; IsChecked is whether it is pinned.
    /// </summary>
    public class PinButton : ToggleButton
    {
    }
}
