/*
 * Adapts a XamButtonGroup to the NativeUI bridge model. GetValue and SetValue translate NativeUI
 * properties into the group's density, display style, selection and per-item styling. AddHandler
 * connects the group's SelectionChanged event to one stored NativeUI handler, which receives the
 * group's current selected indices. The INativeUIButtonGroupBridge methods keep a List of
 * NativeUIButton wrappers in step, index for index, with the group's Buttons collection of native
 * XamButton elements. GetButtonAt answers from that wrapper list, which changes only through those
 * methods.
 */
using System;
using System.Collections.Generic;
using Infragistics.Controls.Inputs.ExportData;
using Infragistics.Controls.Theming.Implementation;

namespace Infragistics.Controls.Inputs
{
    internal class XamButtonGroupBridge : NativeUIElementBridge, INativeUIButtonGroupBridge
    {
        /// <summary>
        /// Calls the base bridge first. For SelectionChanged it then subscribes the bridge's
        /// listener and stores one handler and its component, and a second registration replaces
        /// the stored pair.
        /// </summary>
        public override void AddHandler(object target, NativeUIComponent component, NativeUIBuiltInEvents ev, object handler)
        {
            base.AddHandler(target, component, ev, handler);

            if (ev == NativeUIBuiltInEvents.SelectionChanged)
            {
                var group = (XamButtonGroup)target;
                group.SelectionChanged += XamButtonGroupBridge_SelectionChanged;
                _selectionChangedHandler = (NativeUIButtonGroupSelectionChangedEventHandler)handler;
                _selectionChangedTarget = component;
            }
        }

        /// <summary>
        /// Detaches and clears the single stored handler regardless of which handler is given; the
        /// base bridge is also called.
        /// </summary>
        public override void RemoveHandler(object target, NativeUIComponent component, NativeUIBuiltInEvents ev, object handler)
        {
            base.RemoveHandler(target, component, ev, handler);

            if (ev == NativeUIBuiltInEvents.SelectionChanged)
            {
                var group = (XamButtonGroup)target;
                group.SelectionChanged -= XamButtonGroupBridge_SelectionChanged;
                _selectionChangedHandler = null;
                _selectionChangedTarget = null;
            }
        }

        /// <summary>
        /// Builds the NativeUI argument from the sender's current SelectedIndices rather than from
        /// the control's event args. That value is cast to int[], so it must be an int array at
        /// runtime or the cast throws InvalidCastException.
        /// </summary>
        private void XamButtonGroupBridge_SelectionChanged(object? sender, ButtonGroupSelectionChangedEventArgs args)
        {
            if (_selectionChangedHandler != null)
            {
                var arg = new NativeUIButtonGroupSelectionChangedEventArgs();

                var source = (XamButtonGroup)sender;
                int[] selected = (int[])source.SelectedIndices;

                arg.SelectedIndexes = selected;
                _selectionChangedHandler(_selectionChangedTarget, arg);
            }
        }

        /// <summary>
        /// Wrapper for each button, kept at the same index as its native XamButton in the group's
        /// Buttons collection by the add, update, insert and remove methods below.
        /// </summary>
        System.Collections.Generic.List<NativeUIButton> _buttons = new List<NativeUIButton>();
        NativeUIButtonGroupSelectionChangedEventHandler _selectionChangedHandler;
        object _selectionChangedTarget;

        public override object GetValue(object target, NativeUIBuiltInProperties property)
        {
            var group = (XamButtonGroup)target;

            switch (property)
            {
                case NativeUIBuiltInProperties.Density:
                    var density = group.Density;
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
                    return group.BaseTheme;

                case NativeUIBuiltInProperties.SelectedIndices:
                    return group.SelectedIndices;

                // Flat and Outlined map by name to the NativeUI group display type.
                case NativeUIBuiltInProperties.DisplayType:
                    switch (group.DisplayType)
                    {
                        case ButtonGroupDisplayStyle.Flat:
                            return NativeUIButtonGroupDisplayType.Flat;
                        case ButtonGroupDisplayStyle.Outlined:
                            return NativeUIButtonGroupDisplayType.Outlined;
                        default:
                            return NativeUIButtonDisplayType.Raised;
                    }

                case NativeUIBuiltInProperties.IsDisabled:
                    return group.IsDisabled;

                // Hover color and corner radius are read from the group's item-level properties,
                // which style its buttons rather than the group as a whole.
                case NativeUIBuiltInProperties.HoverBackgroundColor:
                    return group.ItemHoverBackgroundColor;

                case NativeUIBuiltInProperties.CornerRadius:
                    return group.ItemCornerRadius;

                case NativeUIBuiltInProperties.ItemBorderColor:
                    return group.ItemBorderColor;
            }

            return null;
        }

        public override void SetValue(object target, NativeUIBuiltInProperties property, object value)
        {
            var group = (XamButtonGroup)target;

            switch (property)
            {
                case NativeUIBuiltInProperties.Density:
                    var density = (NativeUIDisplayDensity)value;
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
                    group.Density = controlDensity;

                    break;

                case NativeUIBuiltInProperties.BaseTheme:
                    group.BaseTheme = (BaseControlTheme)value;
                    break;

                // The value must be an int[]; any other collection type fails the cast.
                case NativeUIBuiltInProperties.SelectedIndices:
                    group.SelectedIndices = (int[])value;
                    break;

                case NativeUIBuiltInProperties.DisplayType:
                    var displayType = (NativeUIButtonGroupDisplayType)value;
                    // Only Flat and Outlined are applied; any other group display type leaves the
                    // current style in place.
                    switch (displayType)
                    {
                        case NativeUIButtonGroupDisplayType.Flat:
                            group.DisplayType = ButtonGroupDisplayStyle.Flat;
                            break;
                        case NativeUIButtonGroupDisplayType.Outlined:
                            group.DisplayType = ButtonGroupDisplayStyle.Outlined;
                            break;
                    }

                    break;

                case NativeUIBuiltInProperties.IsDisabled:
                    group.IsDisabled = (Boolean)value;
                    break;

                case NativeUIBuiltInProperties.HoverBackgroundColor:
                    group.ItemHoverBackgroundColor = (System.Windows.Media.Brush)value;
                    break;

                case NativeUIBuiltInProperties.CornerRadius:
                    // The group takes one radius for all items, so only the TopRight corner of the
                    // incoming CornerRadius is used; e.g. CornerRadius(4, 8, 2, 2) sets
                    // ItemCornerRadius to 8.
                    var cornerRadius = (System.Windows.CornerRadius)value;
                    group.ItemCornerRadius = cornerRadius.TopRight;
                    break;

                case NativeUIBuiltInProperties.ItemBorderColor:
                    group.ItemBorderColor = (System.Windows.Media.Brush)value;
                    break;

                case NativeUIBuiltInProperties.Font:
                    var fontInfo = (Infragistics.FontInfo)value;

                    // As in the button bridge, FontFamily is always copied and the other font
                    // parts only when they have values.
                    group.FontFamily = fontInfo.FontFamily;

                    if (fontInfo.FontSize.HasValue)
                    {
                        group.FontSize = fontInfo.FontSize.Value;
                    }

                    if (fontInfo.FontStretch.HasValue)
                    {
                        group.FontStretch = fontInfo.FontStretch.Value;
                    }

                    if (fontInfo.FontStyle.HasValue)
                    {
                        group.FontStyle = fontInfo.FontStyle.Value;
                    }

                    if (fontInfo.FontWeight.HasValue)
                    {
                        group.FontWeight = fontInfo.FontWeight.Value;
                    }
                    break;
            }
        }

        /// <summary>
        /// Appends the wrapper and its NativeElement, which must be a XamButton, so both lists grow
        /// together and index i names the same button in each.
        /// </summary>
        public void AddButton(object target, NativeUIButton button)
        {
            _buttons.Add(button);
            var group = (XamButtonGroup)target;
            group.Buttons.Add((XamButton)(object)(button).NativeElement);
        }

        /// <summary>
        /// Replaces the entry at index in both lists. An index outside the wrapper list throws
        /// ArgumentOutOfRangeException before the group is touched.
        /// </summary>
        public void UpdateButton(object target, int index, NativeUIButton button)
        {
            _buttons[index] = button;
            var group = (XamButtonGroup)target;
            group.Buttons[index] = (XamButton)(object)(button).NativeElement;
        }

        /// <summary>
        /// Inserts at the same position in both lists; as with List.Insert, the index may equal the
        /// current count, which appends.
        /// </summary>
        public void InsertButton(object target, int index, NativeUIButton button)
        {
            _buttons.Insert(index, button);
            var group = (XamButtonGroup)target;
            group.Buttons.Insert(index, (XamButton)(object)(button).NativeElement);
        }

        /// <summary>
        /// Removes the entry at index from both lists, shifting later buttons down by one in each
        /// so the pairing holds.
        /// </summary>
        public void RemoveButton(object target, int index)
        {
            _buttons.RemoveAt(index);
            var group = (XamButtonGroup)target;
            group.Buttons.RemoveAt(index);
        }

        /// <summary>
        /// Returns the wrapper from the bridge's own list; target is not read.
        /// </summary>
        public NativeUIButton GetButtonAt(object target, int index)
        {
            return _buttons[index];
        }

        /// <summary>
        /// Clears the selection by assigning an empty index array through the SelectedIndices
        /// setter.
        /// </summary>
        public void ClearSelection(object target)
        {
            var group = (XamButtonGroup)target;
            group.SelectedIndices = new int[] { };
        }

        /// <summary>
        /// Takes the group's exported visual model and overwrites its Left, Top, Width and Height
        /// with the bounding rectangle from the base bridge's GetBoundingRect.
        /// </summary>
        public override object ExportVisualData(object target)
        {
            var group = (XamButtonGroup)target;
            var visModel = group.ExportVisualModel();
            var rect = GetBoundingRect(target);
            visModel.Left = rect.Left;
            visModel.Top = rect.Top;
            visModel.Width = rect.Width;
            visModel.Height = rect.Height;
            return visModel;
        }
    }
}
