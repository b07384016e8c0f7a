/*
 * One-way WPF converter that maps an AutomationRunbookType to a relative Uri of a runbook icon
 * embedded in the assembly. It returns the Uri itself, not an ImageSource, and leaves loading to
 * the binding target.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Evmeto.RunbookStudio.Shared.Models;

namespace Evmeto.RunbookStudio.Converters
{
    public class FileSystemInfoToImageConverter : IValueConverter
    {
        private const string GraphPowerShellImagePath = "/Evmeto.RunbookStudio;component/Images/GraphPowerShell_32x32.png";
        private const string PowerShellImagePath = "/Evmeto.RunbookStudio;component/Images/PowerShell_32x32.png";
        private const string GraphPowerShellWorkflowImagePath = "/Evmeto.RunbookStudio;component/Images/GraphPowerShellWorkflow_32x32.png";
        private const string PowerShellWorkflowImagePath = "/Evmeto.RunbookStudio;component/Images/PowerShellWorkflow_32x32.png";
        private const string PythonImagePath = "/Evmeto.RunbookStudio;component/Images/Python2_32x32.png";

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Values that are not AutomationRunbookType pass through unchanged. This includes
            // null.
            if (value is not AutomationRunbookType from)
            {
                return value;
            }

            // Several types share one icon. The three PowerShell variants share the PowerShell
            // image. Script and GraphPowerShellWorkflow share the GraphPowerShellWorkflow image.
            // PowerShellWorkflow and Graph share the PowerShellWorkflow image. Both Python
            // versions share the Python image. Any type not listed gives null and so no icon.
            return from switch
            {
                AutomationRunbookType.GraphPowerShell => new Uri(GraphPowerShellImagePath, UriKind.Relative),
                AutomationRunbookType.PowerShell or AutomationRunbookType.PowerShell72 or AutomationRunbookType.PowerShell7 => new Uri(PowerShellImagePath,UriKind.Relative),
                AutomationRunbookType.Script or AutomationRunbookType.GraphPowerShellWorkflow=> new Uri(GraphPowerShellWorkflowImagePath, UriKind.Relative),
                AutomationRunbookType.PowerShellWorkflow or AutomationRunbookType.Graph => new Uri(PowerShellWorkflowImagePath, UriKind.Relative),
                AutomationRunbookType.Python2 or AutomationRunbookType.Python3 => new Uri(PythonImagePath, UriKind.Relative),
                _ => null,
            };
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
     }
}
