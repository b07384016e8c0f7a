/*
 * Shared base for connection field editors. It exposes the definition's name, type, browser kind
 * and requirement flag, and holds the edited Value and a ValidationResult, both of which raise
 * change notifications. Deciding HasValue is left to subclasses.
 */
using EnsureThat;

using FluentValidation.Results;

using Evmeto.RunbookStudio.Shared.Models;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Services;
using ReactiveUI;
using Evmeto.RunbookStudio.Shared.Extensions;

namespace Evmeto.RunbookStudio.ViewModels.Runbook;
public abstract class SmartConnectionFieldViewModelBase : ReactiveObject, ISmartConnectionFieldViewModel
{
    private readonly SmartConnectionFieldDefinition _connectionField;

    protected SmartConnectionFieldViewModelBase(SmartConnectionFieldDefinition connectionField)
    {
        _connectionField = EnsureArg.IsNotNull(connectionField);
        // Help text is built once here, so it reflects the definition as it was at construction.
        HelpText = FormatHelpText();
    }

    public string Value
    {
        get;
        set => this.RaiseAndSetIfChanged(ref field, value);
    } = string.Empty;

    public BrowserType BrowserType => _connectionField.BrowserType;
    /// <summary>
    /// Inverts the definition's IsOptional flag.
    /// </summary>
    public bool IsRequired => !_connectionField.IsOptional;
    public string TypeName => _connectionField.TypeName;
    public string Name => _connectionField.Name;
    public string HelpText { get; }
    public abstract bool HasValue { get; }

    public ValidationResult ValidationResult
    {
        get;
        set => this.RaiseAndSetIfChanged(ref field, value);
    } = new();

    private string FormatHelpText()
    {
        // For a required field of type System.String, this reads "Type: System.String", then a
        // newline, then "Mandatory: " followed by the yes/no text for true.
        return $"Type: {_connectionField.TypeName}{Environment.NewLine}Mandatory: {(!_connectionField.IsOptional).ToYesNoString()}";
    }
}
