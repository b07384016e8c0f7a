using System;
using System.Globalization;
using System.Windows.Data;
using Evmeto.RunbookStudio.Shared.Models;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Converters
{
    /// <summary>
    /// Shows a runbook type by its name, e.g. GraphPowerShell as "Graphical PowerShell", instead of
    /// the enum member.
    /// </summary>
    public class RunbookTypeStringConverter : BindingTypeConverter<AutomationRunbookType, string>, IValueConverter
    {
        public override int GetAffinityForObjects()
        {
            return Preferred;
        }

        /// <summary>
        /// This always succeeds. Script and Graph are the older names of the two workflow types;
        /// undefined values show as "Unknown".
        /// </summary>
        public override bool TryConvert(AutomationRunbookType from, object? conversionHint, out string result)
        {
            result = from switch
            {
                AutomationRunbookType.Script => "PowerShell Workflow",
                AutomationRunbookType.Graph => "Graphical PowerShell Workflow",
                AutomationRunbookType.PowerShellWorkflow => "PowerShell Workflow",
                AutomationRunbookType.PowerShell => "PowerShell",
                AutomationRunbookType.GraphPowerShellWorkflow => "Graphical PowerShell Workflow",
                AutomationRunbookType.GraphPowerShell => "Graphical PowerShell",
                AutomationRunbookType.Python2 => "Python 2",
                AutomationRunbookType.Python3 => "Python 3",
                AutomationRunbookType.PowerShell7 => "PowerShell 7",
                AutomationRunbookType.PowerShell72 => "PowerShell 7.2",
                _ => "Unknown"
            };

            return true;
        }

        public object? Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Input that is not a runbook type, null included, gives null.
            if (value is AutomationRunbookType from &&
                TryConvert(from, null, out var typeString))
            {
                return typeString;
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
