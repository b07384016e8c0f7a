/*
 * Delegate type for icon-click handlers, taking a sender and IconClickedEventArgs.
 */
using Infragistics.Controls.Core;


namespace Infragistics.Controls.Inputs.Implementation
{
    internal delegate void IconClickedEventHandler(object sender, IconClickedEventArgs args);

}
