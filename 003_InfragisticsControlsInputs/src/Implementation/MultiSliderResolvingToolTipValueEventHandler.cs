using Infragistics.Controls.Core;
using System.Runtime.CompilerServices;

namespace Infragistics.Controls.Inputs.Implementation
{
    /// <summary>
    /// Represents the method that will handle the `IgcMultiSlider.ResolvingToolTipValue` event for a <see cref="IgcMultiSlider"/>.
    /// </summary>
    [DontObfuscate]
    [System.Runtime.CompilerServices.WidgetAttribute]
    
    internal delegate void MultiSliderResolvingToolTipValueEventHandler(object sender, MultiSliderResolvingToolTipValueEventArgs args);
}
