using System.Reactive.Linq;
using EnsureThat;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Common.Helpers;
using Evmeto.RunbookStudio.Shared.Models;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Automation;

/// <summary>
/// One runbook parameter in a job dialog: its definition, the value the user enters, and the
/// dialog's validation result for this parameter's name.
/// </summary>
public sealed class RunbookJobParameterViewModel : ReactiveObject, IDisposable
{
    private readonly RunbookParameterDefinition _parameter;
    private readonly ObservableAsPropertyHelper<ValidationResult> _validationResult;

    private object? _value;

    public RunbookJobParameterViewModel(RunbookParameterDefinition parameter, IObservable<ValidationResult> validationResult, object? initialValue)
    {
        _parameter = Ensure.Any.IsNotNull(parameter, nameof(parameter));
        Ensure.Any.IsNotNull(validationResult, nameof(validationResult));

        // An empty or unknown type name resolves to object, so any value is accepted as is.
        ParameterType = TypeHelper.GetUnderlyingTypeFromName(parameter.TypeName);
        _value = initialValue;

        _validationResult = validationResult.ToProperty(this, x => x.ValidationResult, new ValidationResult());
    }

    public bool IsRequired => _parameter.IsRequired;

    public string ParameterName => _parameter.Name;

    public Type ParameterType { get; }

    public string TypeName => _parameter.TypeName;

    public ValidationResult ValidationResult => _validationResult.Value;

    public object? Value
    {
        get => _value;
        set => this.RaiseAndSetIfChanged(ref _value, value);
    }

    public void Dispose()
    {
        _validationResult.Dispose();
    }
}
