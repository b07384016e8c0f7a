/*
 * Connects a XamInputGroup to the native UI layer by sending each built-in property or event to
 * the part of the group that carries it. That part is the group itself, its first input
 * (Inputs[0], cast to XamInput), a XamLabel, or a XamSuffix whose content is a XamIcon. The label
 * and suffix are created on demand and appended to Inputs, so Inputs[0] keeps its place. Events
 * from the input and the suffix icon are wrapped in native argument objects and passed to one
 * stored handler per event kind. Key and click results are copied back to the original event, and
 * enum values are translated in both directions with fixed fallbacks.
 */
using System.Linq;
using System.Windows.Media;
using System.Windows.Input;
using ExpressionType = System.Linq.Expressions.ExpressionType;
using FrameworkElement = System.Windows.FrameworkElement;
using Infragistics.Controls.Theming.Implementation;
using Infragistics.Controls.Inputs.ExportData;

namespace Infragistics.Controls.Inputs
{
    /// <summary>
    /// A native bridge for the XamInputGroup control.
    /// </summary>
    internal class XamInputGroupBridge : NativeUIElementBridge, INativeUIInputBridge
    {
        /// <summary>
        /// Each event kind has a single handler slot, paired with the component passed to
        /// AddHandler, and that component is handed to the handler as its sender. A later
        /// AddHandler for the same kind replaces both values, and RemoveHandler clears both.
        /// </summary>
        NativeUIInputChangingEventHandler _changingHandler;
        private object _changingHandlerTarget;
        NativeUIInputChangingEventHandler _compositionEndHandler;
        private object _compositionEndHandlerTarget;
        NativeUIClickedEventHandler _suffixClickedHandler;
        private object _suffixClickedHandlerTarget;
        NativeUIKeyEventHandler _keyDownHandler;
        private object _keyDownHandlerTarget;
        NativeUIMouseDownEventHandler _mouseDownHandler;
        private object _mouseDownHandlerTarget;

        /// <summary>
        /// Click resolves to the group because the click comes from the suffix icon, which
        /// AddHandler finds or creates inside the group. Every other event resolves to Inputs[0],
        /// which AddHandler and RemoveHandler then cast to XamInput.
        /// </summary>
        public override object GetTargetForBuildInEvent(object ele, NativeUIBuiltInEvents property)
        {
            if (property == NativeUIBuiltInEvents.Click)
            {
                return (XamInputGroup)ele;
            }

            return ((XamInputGroup)ele).Inputs[0];
        }
        public override object GetTargetForBuildInProperty(object ele, NativeUIBuiltInProperties property)
        {
            switch (property)
            {
                // Resolving the Label target creates a label when none exists, so the returned
                // target is a XamLabel that GetValue and SetValue can cast.
                case NativeUIBuiltInProperties.Label:
                {
                    EnsureLabel(ele);

                    return ReturnLabel(ele);
                }
                // The three suffix properties share one XamSuffix. It is created with an empty
                // XamIcon as its content the first time any of the three is resolved.
                case NativeUIBuiltInProperties.SuffixIconName:
                case NativeUIBuiltInProperties.SuffixIconFill:
                case NativeUIBuiltInProperties.SuffixIconStroke:
                {
                    EnsureSuffix(ele);

                    return ReturnSuffix(ele);
                }
                // These properties belong to the text input, and GetValue and SetValue cast the
                // target to XamInput for them.
                case NativeUIBuiltInProperties.Value:
                case NativeUIBuiltInProperties.InputType:
                case NativeUIBuiltInProperties.InputTextAlign:
                case NativeUIBuiltInProperties.ShowSpinner:
                case NativeUIBuiltInProperties.SelectionStart:
                case NativeUIBuiltInProperties.SelectionEnd:
                case NativeUIBuiltInProperties.TextColor:
                {
                    return ((XamInputGroup)ele).Inputs[0];
                }
                
                // These two live on the group itself. Density, DisplayType, BaseTheme and
                // IsDisabled are not listed, so they resolve through the base bridge, and GetValue
                // and SetValue read and write them on a XamInputGroup target.
                case NativeUIBuiltInProperties.IsExpanded:
                case NativeUIBuiltInProperties.BackgroundColor:
                {
                    return ele;
                }
                default:
                {
                    return base.GetTargetForBuildInProperty(ele, property);
                }
            }
        }

        /// <summary>
        /// A linear scan that returns the first XamLabel in Inputs, or null when there is none. If
        /// the group holds two labels, only the earlier one is ever used.
        /// </summary>
        XamLabel ReturnLabel(object ele)
        {
            for(int index = 0; index < ((XamInputGroup)ele).Inputs.Count; index++)
            {
                if (((XamInputGroup)ele).Inputs[index] is XamLabel)
                {
                    return (XamLabel)((XamInputGroup)ele).Inputs[index];
                }
            }
            return null;
        }

        /// <summary>
        /// Appends rather than inserts, so when an input is already present, Inputs[0] is still the
        /// input that the other members cast to XamInput.
        /// </summary>
        void EnsureLabel(object ele)
        {
            if (ReturnLabel(ele) == null)
            {
                ((XamInputGroup)ele).Inputs.Add(new XamLabel());
            }
        }

        /// <summary>
        /// The same first-match scan as ReturnLabel, applied to XamSuffix.
        /// </summary>
        XamSuffix ReturnSuffix(object ele)
        {
            for (int index = 0; index < ((XamInputGroup)ele).Inputs.Count; index++)
            {
                if (((XamInputGroup)ele).Inputs[index] is XamSuffix)
                {
                    return (XamSuffix)((XamInputGroup)ele).Inputs[index];
                }
            }
            return null;
        }

        void EnsureSuffix(object ele)
        {
            if (ReturnSuffix(ele) == null)
            {
                // The content must be a XamIcon because the suffix property cases and the click
                // wiring cast Content to XamIcon.
                var xamSuffix = new XamSuffix { Content = new XamIcon() };
                ((XamInputGroup)ele).Inputs.Add(xamSuffix);
            }
        }
        /// <summary>
        /// For the four input events the target is the XamInput; for Click it is the group,
        /// matching GetTargetForBuildInEvent. The handler is cast to its event's delegate type, so
        /// a handler of another delegate type throws InvalidCastException here.
        /// </summary>
        public override void AddHandler(object target, NativeUIComponent component, NativeUIBuiltInEvents ev, object handler)
        {
            switch (ev)
            {
                case NativeUIBuiltInEvents.Input:
                {
                    ((XamInput)target).Changing += XamInput_Changing;
                    _changingHandler = (NativeUIInputChangingEventHandler)handler;
                    _changingHandlerTarget = component;
                    break;
                }
                case NativeUIBuiltInEvents.KeyDown:
                {
                    ((XamInput)target).KeyDown += XamInput_KeyDown;
                    _keyDownHandler = (NativeUIKeyEventHandler)handler;
                    _keyDownHandlerTarget = component;
                    break;
                }
                case NativeUIBuiltInEvents.MouseDown:
                {
                    ((XamInput)target).MouseDown += XamInput_MouseDown;
                    _mouseDownHandler = (NativeUIMouseDownEventHandler)handler;
                    _mouseDownHandlerTarget = component;
                    break;
                }
                
                case NativeUIBuiltInEvents.CompositionEnd:
                {
                    ((XamInput)target).CompositionEnd += XamInput_CompositionEnd;
                    _compositionEndHandler = (NativeUIInputChangingEventHandler)handler;
                    _compositionEndHandlerTarget = component;
                    break;
                }
                case NativeUIBuiltInEvents.Click:
                {
                    // Click subscribes to the suffix icon's PreviewMouseLeftButtonDown, creating
                    // the suffix first if needed, so only presses on that icon reach the click
                    // handler.
                    EnsureSuffix(target);

                    var xamIcon = (XamIcon)ReturnSuffix(target).Content;

                    xamIcon.PreviewMouseLeftButtonDown += XamIcon_Click;
                    _suffixClickedHandler = (NativeUIClickedEventHandler)handler;
                    _suffixClickedHandlerTarget = component;
                    break;
                }
                default:
                {
                    // Unlisted events go to the base bridge with the original target.
                    base.AddHandler(target, component, ev, handler);
                    break;
                }
            }
        }

        /// <summary>
        /// Only the original source is copied into the native arguments before the stored handler
        /// is called.
        /// </summary>
        private void XamInput_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (_mouseDownHandler != null)
            {
                var args = new NativeUIMouseEventArgs();
                args.OriginalSource = e.OriginalSource;
                _mouseDownHandler(this._mouseDownHandlerTarget, args);
            }
        }

        /// <summary>
        /// Copies the key code and modifier state out, calls the handler, then pushes the handler's
        /// decisions back: StopPropagation and PreventDefault on the native arguments become calls
        /// on the original event. The copy-back has to follow the handler call, because the handler
        /// is where those flags get set.
        /// </summary>
        void XamInput_KeyDown(object sender, KeyEventArgs args)
        {
            if (_keyDownHandler != null)
            {
                var nativeArgs = new NativeUIKeyEventArgs();
                nativeArgs.KeyCode = args.KeyCode;
                nativeArgs.DefaultPrevented = args.DefaultPrevented;
                nativeArgs.Ctrl = args.Ctrl;
                nativeArgs.Shift = args.Shift;
                nativeArgs.Alt = args.Alt;
                nativeArgs.OriginalEvent = args.OriginalEvent;
                _keyDownHandler(this._keyDownHandlerTarget, nativeArgs);

                if (nativeArgs.StopPropagation)
                {
                    args.StopPropagation();
                }

                if (nativeArgs.PreventDefault)
                {
                    args.PreventDefault();
                }
            }
        }

        /// <summary>
        /// Runs on the suffix icon's preview left-button press. When the handler sets Handled, the
        /// original event is marked handled; a Handled of false leaves the original event's flag as
        /// it was.
        /// </summary>
        void XamIcon_Click(object sender, MouseButtonEventArgs e)
        {
            if (_suffixClickedHandler != null)
            {
                var nativeArgs = new NativeUIClickedEventArgs();
                _suffixClickedHandler(this._suffixClickedHandlerTarget, nativeArgs);

                if (nativeArgs.Handled)
                {
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Passes the new value and the composition-in-progress flag straight through.
        /// XamInput_CompositionEnd below builds the same argument type from the same two fields for
        /// its own handler.
        /// </summary>
        void XamInput_Changing(object sender, InputChangeEventArgs args)
        {
            if (_changingHandler != null)
            {
                var nativeArgs = new NativeUIInputChangingEventArgs();
                nativeArgs.IsCompositionInProgress = args.IsCompositionInProgress;
                nativeArgs.Value = args.Value;
                _changingHandler(this._changingHandlerTarget, nativeArgs);
            }
        }

        void XamInput_CompositionEnd(object sender, InputChangeEventArgs args)
        {
            if (_compositionEndHandler != null)
            {
                var nativeArgs = new NativeUIInputChangingEventArgs();
                nativeArgs.IsCompositionInProgress = args.IsCompositionInProgress;
                nativeArgs.Value = args.Value;
                _compositionEndHandler(this._compositionEndHandlerTarget, nativeArgs);
            }
        }

        /// <summary>
        /// The target must already be the part chosen by GetTargetForBuildInProperty: the group,
        /// the XamInput, the XamLabel or the XamSuffix, depending on the property. Unlisted
        /// properties return null instead of asking the base bridge.
        /// </summary>
        public override object GetValue(object target, NativeUIBuiltInProperties property)
        {
            switch (property)
            {
                case NativeUIBuiltInProperties.BackgroundColor:
                {
                    return ((XamInputGroup)target).BackgroundColor;
                }
                case NativeUIBuiltInProperties.IsExpanded:
                {
                    return ((XamInputGroup)target).IsExpanded;
                }
                case NativeUIBuiltInProperties.Value:
                {
                    return ((XamInput)target).Value;
                }
                // The five control densities map one to one onto native densities, and any value
                // not listed falls into the Comfortable case.
                case NativeUIBuiltInProperties.Density:
                {
                    ControlDisplayDensity density = ((XamInputGroup)target).Density;
                    switch(density)
                    {
                        case ControlDisplayDensity.Compact:
                        {
                            return NativeUIDisplayDensity.Compact;
                        } 
                        
                        case ControlDisplayDensity.Comfortable:
                        default:
                        {
                            return NativeUIDisplayDensity.Comfortable;        
                        }
                        case ControlDisplayDensity.Cosy:
                        {
                            return NativeUIDisplayDensity.Cosy;
                        }
                        case ControlDisplayDensity.Medium:
                        {
                            return NativeUIDisplayDensity.Medium;
                        }
                        case ControlDisplayDensity.Spacious:
                        {
                            return NativeUIDisplayDensity.Spacious;
                        }
                        
                    }
                }
                // Line and Box map directly. Border and any other value give Border.
                case NativeUIBuiltInProperties.DisplayType:
                {
                    InputGroupDisplayType displayType = ((XamInputGroup)target).DisplayType;
                    switch(displayType)
                    {
                        case InputGroupDisplayType.Line:
                        {
                            return NativeUIInputDisplayType.Line;
                        }
                        case InputGroupDisplayType.Box:
                        {
                            return NativeUIInputDisplayType.Box;
                        }
                        default:
                        case InputGroupDisplayType.Border:
                        {
                            return NativeUIInputDisplayType.Border;
                        }
                    }
                }
                case NativeUIBuiltInProperties.BaseTheme:
                {
                    return ((XamInputGroup)target).BaseTheme;
                }
                case NativeUIBuiltInProperties.InputType:
                {
                    return ((XamInput)target).InputType;
                }
                case NativeUIBuiltInProperties.SelectionStart:
                {
                    return ((XamInput)target).SelectionStart;
                }
                case NativeUIBuiltInProperties.SelectionEnd:
                {
                    return ((XamInput)target).SelectionEnd;
                }
                // The four alignments map one to one. A value outside them breaks out of the
                // switch and reaches the final return null.
                case NativeUIBuiltInProperties.InputTextAlign:
                {
                    var textAlignment = ((XamInput)target).TextAlignment;
                    switch(textAlignment)
                    {
                        case System.Windows.HorizontalAlignment.Left:
                        {
                            return NativeUIComponentHorizontalAlignment.Left;
                        }
                        case System.Windows.HorizontalAlignment.Right:
                        {
                            return NativeUIComponentHorizontalAlignment.Right;
                        }
                        case System.Windows.HorizontalAlignment.Center:
                        {
                            return NativeUIComponentHorizontalAlignment.Center;
                        }
                        case System.Windows.HorizontalAlignment.Stretch:
                        {
                            return NativeUIComponentHorizontalAlignment.Stretch;
                        }
                    }
                    break;
                }
                case NativeUIBuiltInProperties.ShowSpinner:
                {
                    return ((XamInput)target).ShowSpinner;
                }
                case NativeUIBuiltInProperties.IsDisabled:
                {
                    return ((XamInputGroup)target).IsDisabled;
                }
                case NativeUIBuiltInProperties.TextColor:
                {
                    return ((XamInput)target).TextColor;
                }
                case NativeUIBuiltInProperties.Label:
                {
                    return ((XamLabel)target).Text;
                }
                // The suffix icon name is stored as the icon's SVGPath, so the value read back is
                // that path string.
                case NativeUIBuiltInProperties.SuffixIconName:
                {
                    return ((XamIcon)((XamSuffix)target).Content).SVGPath;
                }
                case NativeUIBuiltInProperties.SuffixIconFill:
                {
                    return ((XamIcon)((XamSuffix)target).Content).Fill;
                }
                case NativeUIBuiltInProperties.SuffixIconStroke:
                {
                    return ((XamIcon)((XamSuffix)target).Content).Stroke;
                }
                default:
                {
                    return null;
                }
            }

            // Reached only through the InputTextAlign break, because every other case returns
            // directly.
            return null;
        }
        /// <summary>
        /// Mirrors AddHandler: it detaches the wrapper from the same part and clears that event's
        /// single slot, so one call stops delivery for that event kind.
        /// </summary>
        public override void RemoveHandler(object target, NativeUIComponent component, NativeUIBuiltInEvents ev, object handler)
        {
            switch (ev)
            {
                case NativeUIBuiltInEvents.Input:
                {
                    ((XamInput)target).Changing -= XamInput_Changing;
                    _changingHandler = null;
                    _changingHandlerTarget = null;
                    break;
                }
                case NativeUIBuiltInEvents.KeyDown:
                {
                    ((XamInput)target).KeyDown -= XamInput_KeyDown;
                    _keyDownHandler = null;
                    _keyDownHandlerTarget = null;
                    break;
                }
                case NativeUIBuiltInEvents.MouseDown:
                {
                    ((XamInput)target).MouseDown -= XamInput_MouseDown;
                    _mouseDownHandler = null;
                    _mouseDownHandlerTarget = null;
                    break;
                }                
                case NativeUIBuiltInEvents.CompositionEnd:
                {
                    ((XamInput)target).CompositionEnd -= XamInput_CompositionEnd;
                    _compositionEndHandler = null;
                    _compositionEndHandlerTarget = null;
                    break;
                }
                case NativeUIBuiltInEvents.Click:
                {
                    // If no suffix exists yet, one is created here, so the cast of its content to
                    // XamIcon below always has an object to work on.
                    EnsureSuffix(target);

                    var xamIcon = (XamIcon)ReturnSuffix(target).Content;
                    xamIcon.PreviewMouseLeftButtonDown -= XamIcon_Click;
                    _suffixClickedHandler = null;
                    _suffixClickedHandlerTarget = null;
                    break;
                }
                default:
                {
                    base.RemoveHandler(target, component, ev, handler);
                    break;
                }
            }
        }
        /// <summary>
        /// Writes to the part resolved by GetTargetForBuildInProperty. Unlisted properties are
        /// ignored, and nothing is passed on to the base bridge.
        /// </summary>
        public override void SetValue(object target, NativeUIBuiltInProperties property, object value)
        {
            switch (property)
            {
                case NativeUIBuiltInProperties.IsExpanded:
                {
                    ((XamInputGroup)target).IsExpanded = (bool)value;
                    break;
                }
                case NativeUIBuiltInProperties.BackgroundColor:
                {
                    ((XamInputGroup)target).BackgroundColor = (Brush)value;
                    break;
                }
                // The target here is the XamLabel that GetTargetForBuildInProperty found or
                // created.
                case NativeUIBuiltInProperties.Label:
                {
                    ((XamLabel)target).Text = (string)value;
                    break;
                }
                // The value is written directly as SVG path data on the suffix icon; it is not
                // looked up by name in SvgIconRegistry.
                case NativeUIBuiltInProperties.SuffixIconName:
                {
                    ((XamIcon)((XamSuffix)target).Content).SVGPath = (string)value;
                    break;
                }
                case NativeUIBuiltInProperties.SuffixIconFill:
                {
                    ((XamIcon)((XamSuffix)target).Content).Fill = (Brush)value;
                    break;
                }
                case NativeUIBuiltInProperties.SuffixIconStroke:
                {
                    ((XamIcon)((XamSuffix)target).Content).Stroke = (Brush)value;
                    break;
                }
                // The selection offsets are unboxed with (int), so a boxed value of any other
                // numeric type throws InvalidCastException.
                case NativeUIBuiltInProperties.SelectionStart:
                {
                    ((XamInput)target).SelectionStart = (int)value;
                    break;
                }
                case NativeUIBuiltInProperties.SelectionEnd:
                {
                    ((XamInput)target).SelectionEnd = (int)value;
                    break;
                }
                // Casting to string lets a null value through as null.
                case NativeUIBuiltInProperties.Value:
                {
                    ((XamInput)target).Value = (string)value;
                    break;
                }
                case NativeUIBuiltInProperties.Density:
                {
                    // Starts at Comfortable, and any unlisted native density also ends there, so
                    // the group always receives a defined density.
                    ControlDisplayDensity density = ControlDisplayDensity.Comfortable;
                    switch((NativeUIDisplayDensity)value)
                    {
                        default:
                        case NativeUIDisplayDensity.Comfortable:
                        {
                            density = ControlDisplayDensity.Comfortable;
                            break;
                        }
                        case NativeUIDisplayDensity.Compact:
                        {
                            density = ControlDisplayDensity.Compact;
                            break;
                        }
                        case NativeUIDisplayDensity.Spacious:
                        {
                            density = ControlDisplayDensity.Spacious;
                            break;
                        }
                        case NativeUIDisplayDensity.Cosy:
                        {
                            density = ControlDisplayDensity.Cosy;
                            break;
                        }
                        case NativeUIDisplayDensity.Medium:
                        {
                            density = ControlDisplayDensity.Medium;
                            break;
                        }
                    }
                    ((XamInputGroup)target).Density = density;
                    break;
                }
                case NativeUIBuiltInProperties.DisplayType:
                {
                    NativeUIInputDisplayType displayType = (NativeUIInputDisplayType)value;
                    // Border is both the starting value and the fallback for any native display
                    // type other than Line and Box.
                    InputGroupDisplayType displayTypes = InputGroupDisplayType.Border;
                    switch(displayType)
                    {
                        case NativeUIInputDisplayType.Line:
                        {
                            displayTypes = InputGroupDisplayType.Line;
                            break;
                        }
                        default:
                        case NativeUIInputDisplayType.Border:
                        {
                            displayTypes = InputGroupDisplayType.Border;
                            break;
                        }
                        case NativeUIInputDisplayType.Box:
                        {
                            displayTypes = InputGroupDisplayType.Box;
                            break;
                        }
                    }
                    ((XamInputGroup)target).DisplayType = displayTypes;
                    break;
                }
                case NativeUIBuiltInProperties.BaseTheme:
                {
                    ((XamInputGroup)target).BaseTheme = (BaseControlTheme)value;
                    break;
                }
                case NativeUIBuiltInProperties.InputType:
                {
                    var nativeInputType = (NativeUIInputType)value;
                    // Only Text and Number are turned into the input type strings "text" and
                    // "number". Any other native input type leaves the current InputType
                    // unchanged.
                    switch(nativeInputType)
                    {
                        case NativeUIInputType.Text:
                        {
                            ((XamInput)target).InputType = "text";
                            break;
                        }
                        case NativeUIInputType.Number:
                        {
                            ((XamInput)target).InputType = "number";
                            break;
                        }
                    }
                    break;
                }
                case NativeUIBuiltInProperties.InputTextAlign:
                {
                    var nativeHorizontalAlignment = (NativeUIComponentHorizontalAlignment)value;
                    // An unlisted alignment leaves TextAlignment as it was.
                    switch(nativeHorizontalAlignment)
                    {
                        case NativeUIComponentHorizontalAlignment.Left:
                        {
                            ((XamInput)target).TextAlignment = System.Windows.HorizontalAlignment.Left;
                            break;
                        }
                        case NativeUIComponentHorizontalAlignment.Right:
                        {
                            ((XamInput)target).TextAlignment = System.Windows.HorizontalAlignment.Right;
                            break;
                        }
                        case NativeUIComponentHorizontalAlignment.Center:
                        {
                            ((XamInput)target).TextAlignment = System.Windows.HorizontalAlignment.Center;
                            break;
                        }
                        case NativeUIComponentHorizontalAlignment.Stretch:
                        {
                            ((XamInput)target).TextAlignment = System.Windows.HorizontalAlignment.Stretch;
                            break;
                        }
                    }
                    break;
                }
                case NativeUIBuiltInProperties.ShowSpinner:
                {
                    ((XamInput)target).ShowSpinner = (bool)value;
                    break;
                }
                case NativeUIBuiltInProperties.IsDisabled:   
                {
                    // The target here is the group, and the disabled state is written to both the
                    // group and Inputs[0], so both always report the same value after this call.
                    var group = (XamInputGroup)target;
                    var input = (XamInput)group.Inputs[0];
                    group.IsDisabled = (bool)value;
                    input.IsDisabled = (bool)value;
                    break;
                }
                case NativeUIBuiltInProperties.TextColor:
                {
                    ((XamInput)target).TextColor = (Brush)value;
                    break;
                }
            }
            
        }
        /// <summary>
        /// Focus is moved to the first input's implementation rather than to the group.
        /// </summary>
        public override void Focus(object nativeElement)
        {
            ((XamInput)((XamInputGroup)nativeElement).Inputs[0]).Implementation.Focus(false);
        }
        /// <summary>
        /// Select and SetSelectionRange take the group and act on Inputs[0], so they require the
        /// first input to be a XamInput.
        /// </summary>
        public void Select(object target)
        {
            var xamInput = (XamInput)((XamInputGroup)target).Inputs[0];
            xamInput.Select();
        }
        
        /// <summary>
        /// Resets the expanded state through the group's implementation, while IsExpanded writes go
        /// through the property.
        /// </summary>
        public void ResetIsExpanded(object target)
        {
            ((XamInputGroup)target).Implementation.ResetIsExpanded();    
        }
        
        /// <summary>
        /// For example, SetSelectionRange(group, 2, 5) passes 2 and 5 unchanged to the first input;
        /// no range checking happens here.
        /// </summary>
        public void SetSelectionRange(object target, int selectionStart, int selectionEnd)
        {
            var xamInput = (XamInput)((XamInputGroup)target).Inputs[0];
            xamInput.SetSelectionRange(selectionStart, selectionEnd);
        }

        public override object ExportVisualData(object target)
        {
            // This method checks its input, unlike the other members. A target that is not a
            // XamInputGroup, or whose Inputs is null, empty or does not start with a XamInput,
            // yields null instead of throwing.
            if (!(target is XamInputGroup))
            {
                return null;
            }
            var group = (XamInputGroup)target;

            if (group.Inputs == null || group.Inputs.Count == 0 || !(group.Inputs[0] is XamInput))
            {
                return null;
            }
            // The model comes from the inner input, but its position and size are overwritten with
            // the group's bounding rectangle, so the export uses the group's bounds rather than
            // the input's.
            var result = ((XamInput)group.Inputs[0]).ExportVisualModel();
            var componentBounds = this.GetBoundingRect(target);

            result.Left = componentBounds.Left;
            result.Top = componentBounds.Top;
            result.Width = componentBounds.Width;
            result.Height = componentBounds.Height;

            return result;
        }
    }
}
