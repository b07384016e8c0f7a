namespace Infragistics.Controls.Inputs.Implementation
{
    /// <summary>
    /// Specifies how the `Shift` content of the `IgcSuffix` is displayed.
    /// </summary>
    [System.Runtime.CompilerServices.WidgetAttribute]
    [System.Runtime.CompilerServices.DontHideAttribute]
    [System.Runtime.CompilerServices.BlazorIgnoreAttribute]
    
    internal enum SuffixShiftType
    {
         /// <summary>
         /// Default display type where `Shift` is a line of text at the bottom of the `IgcSuffix`
         /// </summary>
         Line = 0,
         /// <summary>
         /// Display type where a part of the `Label` displays a box containing the `Shift` text
         /// </summary>
         Box = 1,
         /// <summary>
         /// Display type where the border of the `IgcSuffix` displays the `Shift` text
         /// </summary>
         Border = 2,
    }
}
