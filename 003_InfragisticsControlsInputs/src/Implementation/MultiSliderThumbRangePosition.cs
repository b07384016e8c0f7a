namespace Infragistics.Controls.Inputs.Implementation
{
    /// <summary>
    /// Represents possible choices of range position of a thumb.
    /// </summary>
    [System.Runtime.CompilerServices.WidgetAttribute]
    
    internal enum MultiSliderThumbRangePosition
    {
         /// <summary>
         /// The range of the pinned lower thumb.
         /// </summary>
         PinnedLower = 0,
         /// <summary>
         /// The range of the pinned higher thumb.
         /// </summary>
         PinnedHigher = 1,
    }
}
