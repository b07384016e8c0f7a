/*
 * Picks the editor template for a connection field: a browser text box when a browser type is set,
 * else a checkbox for booleans, a value list when values exist, else plain text.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Evmeto.RunbookStudio.Shared.Models;
using Evmeto.RunbookStudio.ViewModels.Runbook;

namespace Evmeto.RunbookStudio.Helpers;

public class SmartConnectionFieldDataTemplateSelector : DataTemplateSelector
{
    public DataTemplate BoolTemplate { get; set; }

    public DataTemplate TextTemplate { get; set; }

    public DataTemplate TextWithBrowser { get; set; }

    public DataTemplate TextWithValues { get; set; }

    public override DataTemplate SelectTemplate(object item, DependencyObject container)
    {
        var field = item as SmartConnectionFieldViewModel;

        if (field == null)
        {
            return null;
        }

        if (field.BrowserType != BrowserType.None)
        {
            return TextWithBrowser;
        }

        // Type.GetType needs a resolvable name such as "System.Boolean". The alias "bool" or an
        // unknown name gives null, so the field falls through to the text templates.
        var isBool = Type.GetType(field.TypeName, false) == typeof(bool);
        if (isBool)
        {
            return BoolTemplate;
        }

        return field.Values.Any() ? TextWithValues : TextTemplate;
    }
}
