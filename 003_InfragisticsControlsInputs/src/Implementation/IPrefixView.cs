/*
 * Declares the view for a Prefix model, with init, attach and detach hooks, a readiness check,
 * shift-position updates, sub-content appending and a container handoff.
 */
using Infragistics.Controls.Core;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;


namespace Infragistics.Controls.Inputs.Implementation
{
    internal interface IPrefixView
    {
        Prefix Model { get; set; }

        void OnInit();

        void UpdateShiftPosition();
        void OnDetachedFromUI();
        void OnAttachedToUI();
        bool Ready();
        void AppendSubContent(object content);
        void OnContainerProvided(object container);
    }
}
