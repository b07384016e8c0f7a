/*
 * Adapts a XamButton to the platform-neutral NativeUI property and event model. GetValue and
 * SetValue turn each NativeUIBuiltInProperties key into a read or write on the button, converting
 * between the NativeUI enums and the control's own density, display-style and alignment enums.
 * AddHandler and RemoveHandler connect the control's Clicked event to one stored NativeUI click
 * handler, which the private listener then calls with the owning component as sender. Besides that
 * handler and its target, the bridge keeps the object last set through the Data property. These
 * fields live on the bridge rather than on the target button, so they reflect the most recent
 * calls made on this instance, whatever target was passed.
 */
using Infragistics.Controls.Theming.Implementation;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Infragistics.Controls.Inputs
{
    internal class XamButtonBridge : NativeUIElementBridge
    {
        /// <summary>
        /// The base bridge gets every event first, and only Click is handled here. The bridge
        /// subscribes its own listener to Clicked and keeps a single handler and target, so a later
        /// Click registration replaces the pair stored by an earlier one. The handler must be a
        /// NativeUIButtonClickedEventHandler, or the cast throws InvalidCastException.
        /// </summary>
        public override void AddHandler(object target, NativeUIComponent component, NativeUIBuiltInEvents ev, object handler)
        {
            base.AddHandler(target, component, ev, handler);

            if (ev == NativeUIBuiltInEvents.Click)
            {
                var btn = (XamButton)target;
                btn.Clicked += XamButtonBridge_Clicked;
                _clickedHandler = (NativeUIButtonClickedEventHandler)handler;
                _clickedHandlerTarget = component;
            }
        }

        /// <summary>
        /// Forwards a button click to the stored NativeUI handler, passing the component recorded
        /// in AddHandler as sender and a newly created argument object. Nothing from the control's
        /// ButtonClickEventArgs is copied across, and once RemoveHandler has cleared the handler
        /// this does nothing.
        /// </summary>
        private void XamButtonBridge_Clicked(object? sender, ButtonClickEventArgs args)
        {
            if (_clickedHandler != null)
            {
                var arg = new NativeUIButtonClickedEventArgs();
                _clickedHandler(_clickedHandlerTarget, arg);
            }
        }

        /// <summary>
        /// Reads one property from the button and converts it to its NativeUI form; target must be
        /// a XamButton or the cast throws. Properties without a case, including Font, which
        /// SetValue does accept, fall through to return null rather than reaching the base bridge.
        /// </summary>
        public override object GetValue(object target, NativeUIBuiltInProperties property)
        {
            var btn = (XamButton)target;

            switch (property)
            {
                case NativeUIBuiltInProperties.Content:
                    return btn.Content;

                case NativeUIBuiltInProperties.Density:
                    var density = btn.Density;
                    // Comfortable is only the fallback for a density with no case below; each
                    // listed ControlDisplayDensity maps to the NativeUI value of the same name.
                    NativeUIDisplayDensity nativeDensity = NativeUIDisplayDensity.Comfortable;
                    switch (density)
                    {
                        case ControlDisplayDensity.Standard:
                            nativeDensity = NativeUIDisplayDensity.Standard;
                            break;
                        case ControlDisplayDensity.Comfortable:
                            nativeDensity = NativeUIDisplayDensity.Comfortable;
                            break;
                        case ControlDisplayDensity.Small:
                            nativeDensity = NativeUIDisplayDensity.Small;
                            break;
                        case ControlDisplayDensity.Cosy:
                            nativeDensity = NativeUIDisplayDensity.Cosy;
                            break;
                        case ControlDisplayDensity.Compact:
                            nativeDensity = NativeUIDisplayDensity.Compact;
                            break;
                    }
                    return nativeDensity;

                case NativeUIBuiltInProperties.BaseTheme:
                    return btn.BaseTheme;

                // Data returns the object stored by SetValue, not the button's Content. When a
                // NativeUIComponent was set, Content holds its NativeElement while this still
                // returns the component itself.
                case NativeUIBuiltInProperties.Data:
                    return _content;

                case NativeUIBuiltInProperties.DisplayType:
                    switch (btn.DisplayType)
                    {
                        case ButtonDisplayStyle.Fab:
                            return NativeUIButtonDisplayType.Fab;
                        case ButtonDisplayStyle.Flat:
                            return NativeUIButtonDisplayType.Flat;
                        case ButtonDisplayStyle.Icon:
                            return NativeUIButtonDisplayType.Icon;
                        case ButtonDisplayStyle.Outlined:
                            return NativeUIButtonDisplayType.Outlined;
                        case ButtonDisplayStyle.Raised:
                            return NativeUIButtonDisplayType.Raised;
                        // Any style without its own case reads back as Raised.
                        default:
                            return NativeUIButtonDisplayType.Raised;
                    }

                case NativeUIBuiltInProperties.DisableRipple:
                    return btn.DisableRipple;

                case NativeUIBuiltInProperties.IsDisabled:
                    return btn.IsDisabled;

                case NativeUIBuiltInProperties.DisableHover:
                    return btn.DisableHover;

                // The NativeUI flag is the inverse of the control's, so IsFocusStyleEnabled false
                // reads as DisableFocusStyling true.
                case NativeUIBuiltInProperties.DisableFocusStyling:
                    return btn.IsFocusStyleEnabled == false;

                case NativeUIBuiltInProperties.HoverBackgroundColor:
                    return btn.HoverBackgroundColor;

                // The button keeps four separate content-padding values, and they are packed into
                // one Thickness; e.g. left 4, top 2, right 6, bottom 2 gives Thickness(4, 2, 6,
                // 2).
                case NativeUIBuiltInProperties.Padding:
                    return new Thickness(btn.ContentPaddingLeft, btn.ContentPaddingTop, btn.ContentPaddingRight, btn.ContentPaddingBottom);

                case NativeUIBuiltInProperties.CornerRadius:
                    return btn.CornerRadius;

                case NativeUIBuiltInProperties.MinWidth:
                    return btn.MinWidth;

                case NativeUIBuiltInProperties.DisablePointer:
                    return btn.DisablePointer;

                case NativeUIBuiltInProperties.BorderColor:
                    return btn.BorderColor;

                case NativeUIBuiltInProperties.BackgroundColor:
                    return btn.BackgroundColor;
            }

            return null;
        }

        /// <summary>
        /// Removing Click detaches this bridge's listener and drops the stored handler whatever
        /// handler is passed, so one removal ends click forwarding for all subscribers. As in
        /// AddHandler, the base bridge is also called.
        /// </summary>
        public override void RemoveHandler(object target, NativeUIComponent component, NativeUIBuiltInEvents ev, object handler)
        {
            base.RemoveHandler(target, component, ev, handler);

            if (ev == NativeUIBuiltInEvents.Click)
            {
                var btn = (XamButton)target;
                btn.Clicked -= XamButtonBridge_Clicked;
                _clickedHandler = null;
                _clickedHandlerTarget = null;
            }
        }

        /// <summary>
        /// Writes one property onto the button. Each case unboxes value to an exact type, so a
        /// mismatched box throws InvalidCastException; e.g. a boxed int 100 for MinWidth fails the
        /// cast to Double. Properties with no case are ignored, and the base bridge is not called.
        /// </summary>
        public override void SetValue(object target, NativeUIBuiltInProperties property, object value)
        {
            var btn = (XamButton)target;

            switch (property)
            {
                case NativeUIBuiltInProperties.Content:
                    btn.Content = value;
                    break;

                // The caller's object is kept in _content for GetValue(Data), while the button is
                // given something it can display. A NativeUIComponent is unwrapped to its
                // NativeElement, and any other value becomes the content unchanged.
                case NativeUIBuiltInProperties.Data:
                    _content = value;

                    if (value is NativeUIComponent)
                    {
                        btn.Content = ((NativeUIComponent)value).NativeElement;
                    }
                    else
                    {
                        btn.Content = value;
                    }

                    break;

                case NativeUIBuiltInProperties.Density:
                    var density = (NativeUIDisplayDensity)value;
                    // Standard is only the fallback when the incoming density has no case below;
                    // every listed value maps by name.
                    ControlDisplayDensity controlDensity = ControlDisplayDensity.Standard;
                    switch (density)
                    {
                        case NativeUIDisplayDensity.Standard:
                            controlDensity = ControlDisplayDensity.Standard;
                            break;
                        case NativeUIDisplayDensity.Comfortable:
                            controlDensity = ControlDisplayDensity.Comfortable;
                            break;
                        case NativeUIDisplayDensity.Small:
                            controlDensity = ControlDisplayDensity.Small;
                            break;
                        case NativeUIDisplayDensity.Cosy:
                            controlDensity = ControlDisplayDensity.Cosy;
                            break;
                        case NativeUIDisplayDensity.Compact:
                            controlDensity = ControlDisplayDensity.Compact;
                            break;
                    }
                    btn.Density = controlDensity;

                    break;

                case NativeUIBuiltInProperties.BaseTheme:
                    btn.BaseTheme = (BaseControlTheme)value;
                    break;

                case NativeUIBuiltInProperties.DisplayType:
                    var displayType = (NativeUIButtonDisplayType)value;
                    // A display type with no case leaves the button's current DisplayType
                    // unchanged.
                    switch (displayType)
                    {
                        case NativeUIButtonDisplayType.Fab:
                            btn.DisplayType = ButtonDisplayStyle.Fab;
                            break;
                        case NativeUIButtonDisplayType.Flat:
                            btn.DisplayType = ButtonDisplayStyle.Flat;
                            break;
                        case NativeUIButtonDisplayType.Icon:
                            btn.DisplayType = ButtonDisplayStyle.Icon;
                            break;
                        case NativeUIButtonDisplayType.Outlined:
                            btn.DisplayType = ButtonDisplayStyle.Outlined;
                            break;
                        case NativeUIButtonDisplayType.Raised:
                            btn.DisplayType = ButtonDisplayStyle.Raised;
                            break;
                    }

                    break;

                case NativeUIBuiltInProperties.DisableRipple:
                    btn.DisableRipple = (bool)value;
                    break;

                case NativeUIBuiltInProperties.DisableHover:
                    btn.DisableHover = (bool)value;
                    break;

                case NativeUIBuiltInProperties.DisableFocusStyling:
                    // Inverted, matching GetValue: passing true turns the control's focus styling
                    // off.
                    btn.IsFocusStyleEnabled = (bool)value == false;
                    break;

                case NativeUIBuiltInProperties.CornerRadius:
                    btn.CornerRadius = (CornerRadius)value;
                    break;

                case NativeUIBuiltInProperties.Font:
                    var fontInfo = (Infragistics.FontInfo)value;

                    // FontFamily is copied unconditionally, while size, stretch, style and weight
                    // are applied only when present. E.g. a FontInfo with only FontSize 14 set
                    // changes the family and the size and keeps the button's current stretch,
                    // style and weight.
                    btn.FontFamily = fontInfo.FontFamily;

                    if (fontInfo.FontSize.HasValue)
                    {
                        btn.FontSize = fontInfo.FontSize.Value;
                    }

                    if (fontInfo.FontStretch.HasValue)
                    {
                        btn.FontStretch = fontInfo.FontStretch.Value;
                    }

                    if (fontInfo.FontStyle.HasValue)
                    {
                        btn.FontStyle = fontInfo.FontStyle.Value;
                    }

                    if (fontInfo.FontWeight.HasValue)
                    {
                        btn.FontWeight = fontInfo.FontWeight.Value;
                    }

                    break;

                case NativeUIBuiltInProperties.IsDisabled:
                    btn.IsDisabled = (Boolean)value;
                    break;

                case NativeUIBuiltInProperties.HoverBackgroundColor:
                    btn.HoverBackgroundColor = (Brush)value;
                    break;

                case NativeUIBuiltInProperties.Padding:
                    // The Thickness is split back into the four content-padding properties that
                    // GetValue recombines.
                    var thick = (Thickness)value;
                    btn.ContentPaddingLeft = thick.Left;
                    btn.ContentPaddingRight = thick.Right;
                    btn.ContentPaddingTop = thick.Top;
                    btn.ContentPaddingBottom = thick.Bottom;
                    break;

                case NativeUIBuiltInProperties.MinWidth:
                    btn.MinWidth = (Double)value;
                    break;

                case NativeUIBuiltInProperties.DisablePointer:
                    btn.DisablePointer = (Boolean)value;
                    break;

                case NativeUIBuiltInProperties.BorderColor:
                    btn.BorderColor = (Brush)value;
                    break;

                case NativeUIBuiltInProperties.BackgroundColor:
                    btn.BackgroundColor = (Brush)value;
                    break;
            }
        }

        /// <summary>
        /// Sets alignment on the button's Implementation object rather than on the XamButton
        /// itself; a value with no case leaves the alignment unchanged.
        /// </summary>
        public override void SetHorizontalContentAlignment(object target, NativeUIComponentHorizontalAlignment value)
        {
            var btn = (XamButton)target;

            switch (value)
            {
                case NativeUIComponentHorizontalAlignment.Center:
                    btn.Implementation.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
                    break;

                case NativeUIComponentHorizontalAlignment.Left:
                    btn.Implementation.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left;
                    break;

                case NativeUIComponentHorizontalAlignment.Right:
                    btn.Implementation.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
                    break;

                case NativeUIComponentHorizontalAlignment.Stretch:
                    btn.Implementation.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
                    break;
            }
        }

        public override NativeUIComponentHorizontalAlignment GetHorizontalContentAlignment(object target)
        {
            var btn = (XamButton)target;

            // Reads the same Implementation property the setter writes. Any alignment other than
            // Center, Left and Right, Stretch included, reports as Stretch.
            switch (btn.Implementation.HorizontalContentAlignment)
            {
                case System.Windows.HorizontalAlignment.Center:
                    return NativeUIComponentHorizontalAlignment.Center;

                case System.Windows.HorizontalAlignment.Left:
                    return NativeUIComponentHorizontalAlignment.Left;

                case System.Windows.HorizontalAlignment.Right:
                    return NativeUIComponentHorizontalAlignment.Right;

                default:
                    return NativeUIComponentHorizontalAlignment.Stretch;
            }
        }

        public override void SetVerticalContentAlignment(object target, NativeUIComponentVerticalAlignment value)
        {
            var btn = (XamButton)target;

            // Mirrors the horizontal setter on Implementation.VerticalContentAlignment; a value
            // with no case changes nothing.
            switch (value)
            {
                case NativeUIComponentVerticalAlignment.Center:
                    btn.Implementation.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
                    break;

                case NativeUIComponentVerticalAlignment.Bottom:
                    btn.Implementation.VerticalContentAlignment = System.Windows.VerticalAlignment.Bottom;
                    break;

                case NativeUIComponentVerticalAlignment.Stretch:
                    btn.Implementation.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;
                    break;

                case NativeUIComponentVerticalAlignment.Top:
                    btn.Implementation.VerticalContentAlignment = System.Windows.VerticalAlignment.Top;
                    break;
            }
        }

        public override NativeUIComponentVerticalAlignment GetVerticalContentAlignment(object target)
        {
            var btn = (XamButton)target;

            // Bottom, Center and Top map by name, and everything else reports Stretch.
            switch (btn.Implementation.VerticalContentAlignment)
            {
                case System.Windows.VerticalAlignment.Bottom:
                    return NativeUIComponentVerticalAlignment.Bottom;

                case System.Windows.VerticalAlignment.Center:
                    return NativeUIComponentVerticalAlignment.Center;

                case System.Windows.VerticalAlignment.Top:
                    return NativeUIComponentVerticalAlignment.Top;

                default:
                    return NativeUIComponentVerticalAlignment.Stretch;
            }
        }

        /// <summary>
        /// Click handler and sender component recorded by AddHandler and cleared by RemoveHandler.
        /// They belong to the bridge, not to a particular target button.
        /// </summary>
        NativeUIButtonClickedEventHandler _clickedHandler;
        object _clickedHandlerTarget;
        /// <summary>
        /// Last value set through the Data property and returned as-is by GetValue(Data). It is
        /// null until the first such set and changes only in SetValue.
        /// </summary>
        object _content;
        /// <summary>
        /// Returns the button's own exported visual model unchanged. Unlike the group and checkbox
        /// bridges, no bounding rectangle is copied onto it.
        /// </summary>
        public override object ExportVisualData(object target)
        {
            var btn = (XamButton)target;
            return btn.ExportVisualModel();
        }
    }
}
