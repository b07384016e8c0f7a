namespace Infragistics.Controls.Inputs.Implementation
{
    /// <summary>
    /// Specifies how the `Shift` content of the `IgcLabel` is displayed.
    /// </summary>
    [System.Runtime.CompilerServices.WidgetAttribute]
    [System.Runtime.CompilerServices.DontHideAttribute]
    [System.Runtime.CompilerServices.BlazorIgnoreAttribute]
    
    internal enum LabelShiftType
    {
         /// <summary>
         /// Default display type where `Shift` is a line of text at the bottom of the `IgcLabel`
         /// </summary>
         Line = 0,
         /// <summary>
         /// Display type where a part of the `Label` displays a box containing the `Shift` text
         /// </summary>
         Box = 1,
         /// <summary>
         /// Display type where the border of the `IgcLabel` displays the `Shift` text
         /// </summary>
         Border = 2,
    }
}
