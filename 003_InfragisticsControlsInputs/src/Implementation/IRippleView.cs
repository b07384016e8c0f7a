/*
 * Declares the view for a Ripple model. It creates ripple elements from a left, top and radius,
 * builds a key-frame effect for an element, removes elements, and sets or clears the hover color.
 */
using System.Windows;
using System.Windows.Controls;

namespace Infragistics.Controls.Inputs.Implementation
{
    internal interface IRippleView
    {
        Ripple Model { get; set; }

        void OnInit();

        bool Ready();

        void OnEventSourceChanged();

        void RemoveHoverColor();

        void UpdateHoverElement();

        void OnDetachedFromUI();

        void OnAttachedToUI();

        AnimationKeyFrameEffect CreateRippleEffect(object ele, AnimationKeyFrameEffectTiming timing);

        void RemoveRippleElement(object ele);

        object CreateRippleElement(double left, double top, double radius);

        void SetHoverColor();

        void OnContainerProvided(object container);
    }
}
