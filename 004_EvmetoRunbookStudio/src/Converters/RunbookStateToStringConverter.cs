/*
 * Shows an AutomationRunbookState as a short label for ReactiveUI bindings and for a one-way WPF
 * binding. State values not in its list display as "Unknown".
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows.Data;
using Evmeto.RunbookStudio.Models.Automation;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Converters
{
    public class RunbookStateToStringConverter : BindingTypeConverter<AutomationRunbookState, string>, IValueConverter
    {
        public override int GetAffinityForObjects()
        {
            return Preferred;
        }

        /// <summary>
        /// Conversion always succeeds. An unlisted state gets "Unknown", so the label is never
        /// null.
        /// </summary>
        public override bool TryConvert(AutomationRunbookState from, object conversionHint, out string result)
        {
            // Edit shows as "In Edit". New and Published keep their own names.
            result = from switch
            {
                AutomationRunbookState.Edit => "In Edit",
                AutomationRunbookState.New => "New",
                AutomationRunbookState.Published => "Published",
                _ => "Unknown"
            };

            return  true;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Convert passes a null hint and ignores the ConverterParameter, since TryConvert does
            // not use a hint.
            if (value is AutomationRunbookState from &&
                TryConvert(from, null, out var stateString))
            {
                return stateString;
            }

            // Values that are not AutomationRunbookState, null included, give null and no text.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
