/*
 * Declares the same members as the prefix view but for a Suffix model: init, attach, detach,
 * readiness, shift position, sub-content and container handoff.
 */
using Infragistics.Controls.Core;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;


namespace Infragistics.Controls.Inputs.Implementation
{
    internal interface ISuffixView
    {
        Suffix Model { get; set; }

        void OnInit();

        void UpdateShiftPosition();
        void OnDetachedFromUI();
        void OnAttachedToUI();
        bool Ready();
        void AppendSubContent(object content);
        void OnContainerProvided(object container);
    }
}
