namespace Evmeto.RunbookStudio.Controls
{
    /// <summary>
    /// The text field of search boxes: a TextField, whose Text follows every keystroke, so a filter
    /// bound to it updates while typing.
    /// </summary>
    public class TextFieldEx : TextField
    {
    }
}
