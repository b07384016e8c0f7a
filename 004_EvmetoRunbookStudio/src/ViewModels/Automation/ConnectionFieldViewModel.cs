/*
 * Holds a connection field's value and a list of allowed choices taken from its declared type:
 * enum names, "True"/"False" for bool, and an empty list for any other type.
 */
using FluentValidation.Results;
using Evmeto.RunbookStudio.Models.Automation;

namespace Evmeto.RunbookStudio.ViewModels.Automation;

public class ConnectionFieldViewModel : ConnectionFieldViewModelBase
{
    public List<string> Values { get; } = [];

    public ConnectionFieldViewModel(AutomationConnectionFieldDefinition connectionField, string? value)
        : base(connectionField)
    {
        ArgumentNullException.ThrowIfNull(connectionField, nameof(connectionField));
        Values.AddRange(ListValues(connectionField));
        // A value that matches a listed choice ignoring case is replaced by that choice, so "true"
        // becomes "True". An unmatched value is kept as given, and null or empty becomes an empty
        // string.
        Value = !string.IsNullOrEmpty(value)
            ? Values.FirstOrDefault(x => x.Equals(value, StringComparison.OrdinalIgnoreCase)) ?? value
            : string.Empty;
    }

    public override bool HasValue => !string.IsNullOrEmpty(Value);

    private static string[] ListValues(AutomationConnectionFieldDefinition connectionField)
    {
        // With throwOnError false, a type name that cannot be resolved gives null and so an empty
        // list.
        var type = Type.GetType(connectionField.TypeName, throwOnError: false);
        if (type is not null && type.IsEnum)
        {
            return Enum.GetNames(type);
        }
        else if (type == typeof(bool))
        {
            return ["True", "False"];
        }
        return [];
    }
}
