using Infragistics.Controls.Core;

namespace Infragistics.Controls.Inputs.Implementation
{
    /// <summary>
    /// Represents the method that handles the <see cref="IgcMultiSlider.ValueChanging"/> event of the <see cref="IgcMultiSlider"/> control.
    /// </summary>
    [System.Runtime.CompilerServices.WidgetAttribute]
    
    internal delegate void MultiSliderThumbValueChangingEventHandler(object sender, MultiSliderThumbValueChangingEventArgs args);

}
