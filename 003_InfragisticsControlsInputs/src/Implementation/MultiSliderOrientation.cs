namespace Infragistics.Controls.Inputs.Implementation
{
    /// <summary>
    /// Represents different supported orientation choices of the <see cref="IgcMultiSlider"/>.
    /// </summary>
    [System.Runtime.CompilerServices.WidgetAttribute]
    
    internal enum MultiSliderOrientation
    {
         /// <summary>
         /// Horizontal orientation, which means the thumbs move on the x axis and the track is parallel with it.
         /// </summary>
         Horizontal = 0,
         /// <summary>
         /// Vertical orientation, which means the thumbs move on the y axis and the track is parallel with it.
         /// </summary>
         Vertical = 1,
         /// <summary>
         /// Horizontal and vertical orientation, which means the thumbs can move on both x and y axis.
         /// </summary>
         TwoDimensional = 2,
    }
}
