namespace Infragistics.Controls.Inputs.Implementation
{
    /// <summary>
    /// No explicit values, so members number 0 to 3 in declaration order.
    /// </summary>
    internal enum MultiSliderTrackShadeOrientation
    {
        /// <summary>
        /// Horizontal lower
        /// </summary>
        HorizontalLower,   // for horizontal and 2D orientations only
        /// <summary>
        /// Horizontal higher
        /// </summary>
        HorizontalHigher, // for horizontal and 2D orientations only
        /// <summary>
        /// Vertical lower
        /// </summary>
        VerticalLower,   // for vertical and 2D orientations only
        /// <summary>
        /// Vertical higher
        /// </summary>
        VerticalHigher   // for vertical and 2D orientations only
    };
}
