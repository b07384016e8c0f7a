using Infragistics.Controls.Core;

using System.Runtime.CompilerServices;

namespace Infragistics.Controls.Inputs.Implementation
{
    /// <summary>
    /// Represents a method that will handle a change of an input's value.
    /// </summary>
    [UwpWidget]
    [XamWidget]
    [WpfWidget]
    
    internal delegate void InputChangeEventHandler(object sender, InputChangeEventArgs args);
}
