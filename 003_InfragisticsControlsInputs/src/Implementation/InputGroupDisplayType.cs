namespace Infragistics.Controls.Inputs.Implementation
{
    /// <summary>
    /// Represents different supported predefined types of <see cref="IgcInputGroup"/>.
    /// </summary>
    /// <seealso cref="IgcInputGroup"/>
    [System.Runtime.CompilerServices.WidgetAttribute]
    [System.Runtime.CompilerServices.DontHideAttribute]
    internal enum InputGroupDisplayType
    {
         /// <summary>
         /// Default display type where `Shift` is a line of text at the bottom of the `IgcInputGroup`
         /// </summary>
         Line = 0,
         /// <summary>
         /// Display type where a part of the `Label` displays a box containing the `Shift` text
         /// </summary>
         Box = 1,
         /// <summary>
         /// Display type where the border of the `IgcInputGroup` displays the `Shift` text
         /// </summary>
         Border = 2,
         /// <summary>
         /// Search display type where primarily used with search inputs limiting shift options, size and behavior
         /// </summary>
         Search = 3,
    }
}
