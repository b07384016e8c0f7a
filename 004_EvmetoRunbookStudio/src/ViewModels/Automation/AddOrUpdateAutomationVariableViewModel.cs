/*
 * Backs a dialog that creates or edits an Automation variable, holding its name, description,
 * encryption flag, data type and value. One constructor starts a new variable for an account and
 * watches the name for uniqueness. The other loads an existing variable and decodes its JSON value
 * unless the variable is encrypted. In both, changing DataType after construction resets Value to
 * a default for the new type. Saving creates the variable through the account when none was
 * loaded, converts Value to DataType and serializes it to JSON, then stores the service's answer
 * in Result.
 */
using ReactiveUI;

using System.Globalization;
using System.Reactive.Linq;

using FluentValidation;
using FluentValidation.Results;

using JetBrains.Annotations;

using Evmeto.RunbookStudio.Cloud;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.Validators.Automation;

using Ensure = EnsureThat.Ensure;

namespace Evmeto.RunbookStudio.ViewModels.Automation;

public class AddOrUpdateAutomationVariableViewModel : SaveDialogWindowBase
{
    private static readonly AddOrUpdateVariableAssetValidator Validator = new();
    private readonly IAutomationVariableService _variableService;
    private AutomationVariable? _variable;
    private bool _isEncrypted;
    private bool _isNameUnique;
    private object? _value;
    private Type _dataType = typeof(string);
    private string _description = string.Empty;
    private string _variableName = string.Empty;

    public AddOrUpdateAutomationVariableViewModel(AutomationAccount account,
                                                  IAutomationVariableService variableService,
                                                  IMessageService messageService)
                          : base(messageService)
    {
        _variableService = Ensure.Any.IsNotNull(variableService, nameof(variableService));
        Account = Ensure.Any.IsNotNull(account);

        // WhenAnyValue emits the current type as soon as it is subscribed; Skip(1) drops that
        // first value, so only later type changes reset Value.
        this.WhenAnyValue(x => x.DataType)
            .Skip(1)
            .Subscribe(_ => ResetValue());

        // Each non-empty name is checked through the service, empty names emit nothing, and the
        // flag starts out true.
        this.WhenAnyValue(x => x.VariableName)
            .Where(x => x.IsNotNullOrEmpty())
            .Select(name => _variableService.IsVariableNameUnique(Account, name))
            .StartWith(true)
            .BindTo(this, x => x.IsNameUnique);
    }

    public AddOrUpdateAutomationVariableViewModel(AutomationVariable variable,
                                                  IAutomationVariableService variableService,
                                                  IMessageService messageService)
                          : base(messageService)
    {
        _variableService = Ensure.Any.IsNotNull(variableService, nameof(variableService));
        _variable = Ensure.Any.IsNotNull(variable);

        Account = variable.Account;
        VariableId = variable.Id;
        VariableName = variable.Name;
        Description = variable.Description;
        IsEncrypted = variable.IsEncrypted;
        // Encrypted variables load with no value, since their stored value is not decoded.
        Value = variable.IsEncrypted ? null : variable.Value?.FromJsonString();
        DataType = GetDataType(variable);

        // The subscription is made after DataType has been set from the stored value, so Skip(1)
        // keeps the loaded Value from being wiped.
        this.WhenAnyValue(x => x.DataType)
            .Skip(1)
            .Subscribe(_ => ResetValue());
    }

    public AutomationAccount Account { get; }
    public int VariableId { get; }

    public Type DataType
    {
        get => _dataType;
        set => this.RaiseAndSetIfChanged(ref _dataType, value);
    }

    public string Description
    {
        get => _description;
        set => this.RaiseAndSetIfChanged(ref _description, value);
    }

    public bool IsEncrypted
    {
        get => _isEncrypted;
        set => this.RaiseAndSetIfChanged(ref _isEncrypted, value);
    }

    public bool IsNameUnique
    {
        get => _isNameUnique;
        private set => this.RaiseAndSetIfChanged(ref _isNameUnique, value);
    }

    public object? Value
    {
        get => _value;
        set => this.RaiseAndSetIfChanged(ref _value, value);
    }

    public string VariableName
    {
        get => _variableName;
        set => this.RaiseAndSetIfChanged(ref _variableName, value);
    }

    protected override async Task DoSave()
    {
        if (_variable is null)
        {
            _variable = Account.CreateVariable(VariableName);
        }

        _variable.Description = Description;
        _variable.IsEncrypted = IsEncrypted;
        _variable.Value = GetJsonValue();

        Result = await _variableService.CreateOrUpdateAsync(_variable);
    }

    protected override Task<ValidationResult> DoValidate()
    {
        return Validator.ValidateAsync(this);
    }

    /// <summary>
    /// Encrypted variables are always treated as strings. Otherwise the type comes from the decoded
    /// JSON value, and a missing value gives null.
    /// </summary>
    private static Type? GetDataType(AutomationVariable variableAsset)
    {
        if (variableAsset.IsEncrypted)
        {
            return typeof(string);
        }

        return variableAsset.Value?.FromJsonString() switch
        {
            null => null,
            int => typeof(int),
            var x => x.GetType()
        };
    }

    private string? GetJsonValue()
    {
        // Convert.ChangeType with the invariant culture turns the edited value into DataType
        // before it is serialized. For example, a string "42" with DataType int is saved as the
        // JSON for the integer 42.
        return DataType is not null
                   ? Convert.ChangeType(Value, DataType, CultureInfo.InvariantCulture).ToJsonValue()
                   : null;
    }

    /// <summary>
    /// Picks a default for each type: today's UTC date for DateTime, false for bool, 0 for int and
    /// long, and null for every other type. For long the boxed int 0 is converted to DataType by
    /// GetJsonValue at save.
    /// </summary>
    private void ResetValue()
    {
        if (DataType == typeof(DateTime))
        {
            Value = DateTime.UtcNow.Date;
        }
        else if (DataType == typeof(bool))
        {
            Value = false;
        }
        else if (DataType == typeof(int) || DataType == typeof(long))
        {
            Value = 0;
        }
        else
        {
            Value = null;
        }
    }
}
