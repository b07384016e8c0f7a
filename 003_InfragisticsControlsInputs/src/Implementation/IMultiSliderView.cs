/*
 * Declares the view that the multi-slider logic calls into. For each thumb, range or callout model
 * object, the view returns or adds a matching visual, and it also exposes the bar visual. It also
 * takes over mouse capture, cursor shapes, callout text updating and measuring, and redraw
 * requests such as MakeDirty and Flush. Attach and detach hooks mark when the view joins or leaves
 * the UI.
 */
using Infragistics.Controls.Primitives;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.CompilerServices;

namespace Infragistics.Controls.Inputs.Implementation
{
    internal interface IMultiSliderView
    {
        void OnDetachedFromUI();
        void OnAttachedToUI();
        IMultiSliderTrackThumbVisual GetThumbVisual(MultiSliderThumb multiSliderThumb);
        IMultiSliderTrackRangeVisual GetRangeVisual(MultiSliderTrackThumbRange multiSliderTrackThumbRange);
        /// <summary>
        /// Callout visuals are reached through this callback rather than as a returned collection.
        /// </summary>
        void ForCalloutVisuals(Action<IMultiSliderTrackThumbCalloutVisual> act);
        void ReleaseMouseCapture();
        void MakeDirty();
        void EnsureUpDownCursor();
        IMultiSliderTrackBarVisual BarVisual { get;  }
        void GetMouseCapture();
        void EnsureDefaultCursor();
        void EnsureHandCursor();
        void EnsureAllWayCursor();
        void EnsureLeftRightCursor();
        IMultiSliderTrackThumbCalloutVisual GetCalloutForThumb(MultiSliderThumb thumb);
        void UpdateTextBlock(TextBlock calloutText, string text, Infragistics.FontInfo fontInfo);
        Size MeasureText(TextBlock calloutText);
        void NotifySizeChanged();
        void ProvideContainer(object container);
        IMultiSliderTrackThumbVisual AddThumbVisual(MultiSliderThumb item, int v);
        void Flush();
        void RemoveThumbVisual(MultiSliderThumb item);
        Infragistics.FontInfo GetDefaultThumbCalloutTextStyle();
    }
}
