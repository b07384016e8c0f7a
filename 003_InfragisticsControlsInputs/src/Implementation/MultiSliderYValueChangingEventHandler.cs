using Infragistics.Controls.Core;

namespace Infragistics.Controls.Inputs.Implementation
{
    /// <summary>
    /// Represents the method that will handle the 'YValueChanging' event for a <see cref="IgcMultiSlider"/>.
    /// </summary>
    [System.Runtime.CompilerServices.WidgetAttribute]
    
    internal delegate void MultiSliderYValueChangingEventHandler(object sender, MultiSliderYValueChangingEventArgs args);
}
