namespace Infragistics.Controls.Inputs.Implementation
{
    /// <summary>
    /// None is the last member, so its value is 3, not 0.
    /// </summary>
    internal enum MultiSliderVisualArea
    {
        /// <summary>
        /// MultiSliderVisualArea.Thumb
        /// </summary>
        Thumb,
        /// <summary>
        /// MultiSliderVisualArea.RangeThumb
        /// </summary>
        RangeThumb,

        /// <summary>
        /// MultiSliderVisualArea.Bar
        /// </summary>
        Bar,
        /// <summary>
        /// MultiSliderVisualArea.None
        /// </summary>
        None
    }
}
