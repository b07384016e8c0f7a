/*
 * Picks the editor template for a constant-value data source from its list of values and its value
 * type, and returns null for any other kind of item.
 */
using System.Linq;
using System.Management.Automation;
using System.Windows;
using System.Windows.Controls;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.ViewModels.Runbook;

namespace Evmeto.RunbookStudio.Helpers;

public class ConstantValueDataSourceTemplateSelector : DataTemplateSelector
{
    public DataTemplate? BooleanTemplate { get; set; }
    public DataTemplate? DateTimeTemplate { get; set; }
    public DataTemplate? FloatTemplate { get; set; }
    public DataTemplate? IntegerTemplate { get; set; }
    public DataTemplate? SmartOptionTemplate { get; set; }
    public DataTemplate? StringTemplate { get; set; }
    public DataTemplate? TimeSpanTemplate { get; set; }

    public override DataTemplate? SelectTemplate(object item, DependencyObject container)
    {
        if (item is not ConstantValueDataSourceViewModel constantValue)
        {
            return null;
        }

        // A list of allowed values wins over the type, so even a Boolean or a date that has
        // options gets SmartOptionTemplate.
        if (constantValue.Values.Any())
        {
            return SmartOptionTemplate;
        }

        if (constantValue.ValueType == typeof(DateTime) ||
            constantValue.ValueType == typeof(DateTimeOffset))
        {
            return DateTimeTemplate;
        }

        // PowerShell's SwitchParameter is edited in the same way as a Boolean.
        if (constantValue.ValueType == typeof(bool) ||
            constantValue.ValueType == typeof(SwitchParameter))
        {
            return BooleanTemplate;
        }

        // Floating types are tested before integer types, and a type that matches none of these
        // checks or TimeSpan falls through to StringTemplate.
        if (constantValue.ValueType.IsFloatingType())
        {
            return FloatTemplate;
        }

        if (constantValue.ValueType.IsIntegerType())
        {
             return IntegerTemplate;
        }

        if (constantValue.ValueType == typeof(TimeSpan))
        {
            return TimeSpanTemplate;
        }

        return StringTemplate;
    }
}
