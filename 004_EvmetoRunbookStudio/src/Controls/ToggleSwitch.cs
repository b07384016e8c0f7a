using System.Windows.Controls;

namespace Evmeto.RunbookStudio.Controls
{
    /// <summary>
    /// An on/off switch; IsChecked is its state.
    /// </summary>
    public class ToggleSwitch : CheckBox
    {
    }
}
