/*
 * Adapts a XamCheckbox to the NativeUI bridge model. GetValue handles the checked state, ripple,
 * theme and the checked and unchecked colors, and passes any other property to the base bridge.
 * SetValue calls the base bridge first for every property and then applies the checkbox-specific
 * ones. AddHandler and RemoveHandler wire the control's Change event to one stored NativeUI change
 * handler without calling the base bridge.
 */
using Infragistics.Controls.Inputs.ExportData;
using Infragistics.Controls.Theming.Implementation;

namespace Infragistics.Controls.Inputs
{
    internal class XamCheckboxBridge : NativeUIElementBridge
    {
        /// <summary>
        /// Only Change is handled, and unlike SetValue the base bridge is not called. A second
        /// Change registration replaces the stored handler and target.
        /// </summary>
        public override void AddHandler(object target, NativeUIComponent component, NativeUIBuiltInEvents ev, object handler)
        {
            if (ev == NativeUIBuiltInEvents.Change)
            {
                var cbx = (XamCheckbox)target;
                cbx.Change += XamCheckboxBridge_Change;
                _changeHandler = (NativeUICheckboxChangeEventHandler)handler;
                _changeHandlerTarget = component;
            }
        }

        /// <summary>
        /// Forwards the change with the stored component as sender and a new argument object. The
        /// checked state is not carried in the argument; GetValue(Value) reads it from IsChecked.
        /// </summary>
        private void XamCheckboxBridge_Change(object? sender, CheckboxChangeEventArgs args)
        {
            if (_changeHandler != null)
            {
                var arg = new NativeUICheckboxChangeEventArgs();
                _changeHandler(_changeHandlerTarget, arg);
            }
        }

        public override object GetValue(object target, NativeUIBuiltInProperties property)
        {
            var cbx = (XamCheckbox)target;

            switch (property)
            {
                case NativeUIBuiltInProperties.DisableRipple:
                    return cbx.DisableRipple;

                // Value maps to IsChecked.
                case NativeUIBuiltInProperties.Value:
                    return cbx.IsChecked;

                case NativeUIBuiltInProperties.BaseTheme:
                    return cbx.BaseTheme;

                case NativeUIBuiltInProperties.UncheckedBackgroundColor:
                    return cbx.UncheckedBackgroundColor;

                case NativeUIBuiltInProperties.UncheckedBorderColor:
                    return cbx.UncheckedBorderColor;

                case NativeUIBuiltInProperties.CheckedBackgroundColor:
                    return cbx.CheckedBackgroundColor;

                case NativeUIBuiltInProperties.CheckedBorderColor:
                    return cbx.CheckedBorderColor;
            }

            return base.GetValue(target, property);
        }

        public override void RemoveHandler(object target, NativeUIComponent component, NativeUIBuiltInEvents ev, object handler)
        {
            if (ev == NativeUIBuiltInEvents.Change)
            {
                var cbx = (XamCheckbox)target;
                cbx.Change -= XamCheckboxBridge_Change;
                _changeHandler = null;
                _changeHandlerTarget = null;
            }
        }

        public override void SetValue(object target, NativeUIBuiltInProperties property, object value)
        {
            // The base bridge runs first for every property, including the ones handled below.
            base.SetValue(target, property, value);

            var cbx = (XamCheckbox)target;

            switch (property)
            {
                case NativeUIBuiltInProperties.DisableRipple:
                    cbx.DisableRipple = (bool)value;
                    break;

                case NativeUIBuiltInProperties.Value:
                    cbx.IsChecked = (bool)value;
                    break;

                // The checkbox takes its corner radius as a plain double, so value must be a boxed
                // double here, not a CornerRadius as for the button.
                case NativeUIBuiltInProperties.CornerRadius:
                    cbx.CornerRadius = (double)value;
                    break;

                case NativeUIBuiltInProperties.BaseTheme:
                    cbx.BaseTheme = (BaseControlTheme)value;
                    break;

                case NativeUIBuiltInProperties.UncheckedBackgroundColor:
                    cbx.UncheckedBackgroundColor = (System.Windows.Media.Brush)value;
                    break;
                case NativeUIBuiltInProperties.UncheckedBorderColor:
                    cbx.UncheckedBorderColor = (System.Windows.Media.Brush)value;
                    break;

                case NativeUIBuiltInProperties.CheckedBackgroundColor:
                    cbx.CheckedBackgroundColor = (System.Windows.Media.Brush)value;
                    break;

                case NativeUIBuiltInProperties.CheckedBorderColor:
                    cbx.CheckedBorderColor = (System.Windows.Media.Brush)value;
                    break;
            }
        }

        /// <summary>
        /// The exported model gets its position and size from the base bridge's bounding rectangle,
        /// as in the button group bridge.
        /// </summary>
        public override object ExportVisualData(object target)
        {
            var cbx = (XamCheckbox)target;
            var visModel = cbx.ExportVisualModel();
            var rect = GetBoundingRect(target);
            visModel.Left = rect.Left;
            visModel.Top = rect.Top;
            visModel.Width = rect.Width;
            visModel.Height = rect.Height;
            return visModel;
        }

        /// <summary>
        /// Handler and component set by AddHandler(Change) and cleared by RemoveHandler; there is
        /// one pair per bridge instance.
        /// </summary>
        NativeUICheckboxChangeEventHandler _changeHandler;
        object _changeHandlerTarget;
    }
}
