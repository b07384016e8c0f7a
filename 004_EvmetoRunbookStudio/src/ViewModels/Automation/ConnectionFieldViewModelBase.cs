/*
 * Abstract base for one editable field of a connection. It exposes the field definition's name,
 * type and required flag, a read-only help text, a bindable string value and a bindable validation
 * result, and leaves HasValue to subclasses.
 */
using FluentValidation.Results;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Shared.Extensions;
using EnsureThat;

namespace Evmeto.RunbookStudio.ViewModels.Automation;

public abstract class ConnectionFieldViewModelBase : ReactiveObject
{
    private readonly AutomationConnectionFieldDefinition _connectionField;
    /// <summary>
    /// Starts as a FluentValidation result with no errors, so a new field counts as valid until it
    /// is validated.
    /// </summary>
    private ValidationResult _validationResult = new ValidationResult();

    private string _value;

    protected ConnectionFieldViewModelBase(AutomationConnectionFieldDefinition connectionField)
    {
        _connectionField = EnsureArg.IsNotNull(connectionField);
        // Value starts as an empty string and is never null before a subclass assigns it.
        Value = string.Empty;
        HelpText = FormatHelpText();
    }

    public abstract bool HasValue { get; }

    public string HelpText { get; }
    public bool IsRequired => !_connectionField.IsOptional;
    public string Name => _connectionField.Name;
    public string TypeName => _connectionField.TypeName;

    public ValidationResult ValidationResult
    {
        get => _validationResult;
        set => this.RaiseAndSetIfChanged(ref _validationResult, value);
    }

    public string Value
    {
        get => _value;
        set => this.RaiseAndSetIfChanged(ref _value, value);
    }

    private string FormatHelpText()
    {
        // Two lines: the field's type name, then whether the field is mandatory, which is the
        // negation of IsOptional.
        return $"Type: {_connectionField.TypeName}{Environment.NewLine}Mandatory: {(!_connectionField.IsOptional).ToYesNoString()}";
    }
}
