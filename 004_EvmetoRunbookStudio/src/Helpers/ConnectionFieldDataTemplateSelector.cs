/*
 * Chooses the editor template for a connection field: a Boolean field gets BoolTemplate, a field
 * with a list of values gets TextWithValues, and anything else gets TextTemplate.
 */
using System.Windows;
using System.Windows.Controls;
using Evmeto.RunbookStudio.ViewModels.Automation;

namespace Evmeto.RunbookStudio.Helpers;

public class ConnectionFieldDataTemplateSelector : DataTemplateSelector
{
    public DataTemplate? BoolTemplate { get; set; }
    public DataTemplate? TextTemplate { get; set; }
    public DataTemplate? TextWithBrowser { get; set; }
    public DataTemplate? TextWithValues { get; set; }
    
    public override DataTemplate? SelectTemplate(object item, DependencyObject container)
    {
        if (item is not ConnectionFieldViewModel field)
        {
            return null;
        }

        // Passing false makes an unresolvable type name yield null instead of throwing, so such a
        // field goes on to the values check.
        var runtimeType = Type.GetType(field.TypeName, false);

        if (runtimeType == typeof(bool))
        {
            return BoolTemplate;
        }
        if (field.Values.Count > 0)
        {
            return TextWithValues;
        }
        
        return TextTemplate;
    }
}
