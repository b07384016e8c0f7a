using System.Windows;
using System.Windows.Controls;
using Evmeto.RunbookStudio.ViewModels.Automation;

namespace Evmeto.RunbookStudio.Helpers;

/// <summary>
/// Picks the editor for a job parameter: a check box for a bool, a text box for anything else.
/// </summary>
public class RunbookJobParameterTemplateSelector : DataTemplateSelector
{
    public DataTemplate? BoolTemplate { get; set; }

    public DataTemplate? TextTemplate { get; set; }

    public override DataTemplate? SelectTemplate(object item, DependencyObject container)
    {
        if (item is not RunbookJobParameterViewModel parameter)
        {
            return null;
        }

        return parameter.ParameterType == typeof(bool) ? BoolTemplate : TextTemplate;
    }
}
