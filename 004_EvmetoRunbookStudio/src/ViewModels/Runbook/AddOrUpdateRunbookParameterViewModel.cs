/*
 * Backs the dialog that creates a new runbook parameter or edits an existing one. Passing no
 * parameter starts a fresh one with a new GUID id and string type; otherwise the parameter's
 * fields are loaded with change notifications suppressed. Afterwards, changing IsRequired or
 * ParameterType resets DefaultValue, and changing the type also turns off IsDefaultValueUsed.
 * Saving builds a new RunbookParameter from the fields and hands it to the runbook's AddOrUpdate.
 */
using System.Globalization;
using System.Reactive.Linq;

using EnsureThat;

using ReactiveUI;

using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.Shared.Models;
using Evmeto.RunbookStudio.Validators.Runbook;


namespace Evmeto.RunbookStudio.ViewModels.Runbook;

public class AddOrUpdateRunbookParameterViewModel : SaveDialogWindowBase
{
    private static readonly AddOrUpdateRunbookParameterValidator Validator = new();

    private object _defaultValue;
    private string _description = string.Empty;
    private bool _isDefaultValueUsed;
    private bool _isRequired;

    private string _parameterName = string.Empty;
    private Type _parameterType;

    public AddOrUpdateRunbookParameterViewModel(IGraphicalRunbookViewModel runbook, Services.IMessageService messageService, RunbookParameter runbookParameter = null)
        : base(messageService)
    {
        Runbook = Ensure.Any.IsNotNull(runbook, nameof(runbook));
        using (SuppressChangeNotifications())
        {
            if (runbookParameter is null)
            {
                Id = Guid.NewGuid().ToString("D", CultureInfo.InvariantCulture);
                ParameterType = typeof(string);
                IsNew = true;
            }
            else
            {
                Id = runbookParameter.Id;
                ParameterName = runbookParameter.Name;
                Description = runbookParameter.Description;

                // A type name that Type.GetType cannot resolve yields null instead of throwing,
                // and the editor falls back to string.
                ParameterType = Type.GetType(runbookParameter.TypeName, false) ?? typeof(string);

                IsRequired = runbookParameter.IsRequired;

                IsDefaultValueUsed = runbookParameter.DefaultValue is not null;
                DefaultValue = runbookParameter.DefaultValue;
            }
        }

        this.WhenAny(x => x.IsRequired, x => x.ParameterType, (_, _) => GetDefaultDefaultValue())

            //
            // Skip the first time so that we don't break the restoration of the object
            // from a file
            .Skip(1)
            .BindTo(this, x => x.DefaultValue);

        // A new type makes the old default meaningless, so the default is switched off; skipping
        // the first emission keeps the loaded setting.
        this.WhenAnyValue(x => x.ParameterType)
            .Skip(1)
            .Subscribe(_ => IsDefaultValueUsed = false);
    }

    public object DefaultValue
    {
        get => _defaultValue;
        set => this.RaiseAndSetIfChanged(ref _defaultValue, value);
    }

    public string Description
    {
        get => _description;
        set => this.RaiseAndSetIfChanged(ref _description, value);
    }

    public string Id { get; }

    public bool IsDefaultValueUsed
    {
        get => _isDefaultValueUsed;
        set => this.RaiseAndSetIfChanged(ref _isDefaultValueUsed, value);
    }

    /// <summary>
    /// Excludes the parameter being edited by id, ignoring case, then compares names
    /// case-sensitively. Example: editing id X named "Count" among X "Count" and Y "Limit" is
    /// unique, while renaming it to "Limit" is not; "limit" would still count as unique.
    /// </summary>
    public bool IsNameUnique =>
        !Parameters
            .ExceptWhere(x => x.Id.Equals(Id, StringComparison.OrdinalIgnoreCase))
            .Any(x => x.Name.Equals(ParameterName, StringComparison.Ordinal));

    public bool IsNew { get; }

    public bool IsRequired
    {
        get => _isRequired;
        set => this.RaiseAndSetIfChanged(ref _isRequired, value);
    }

    public string ParameterName
    {
        get => _parameterName;
        set => this.RaiseAndSetIfChanged(ref _parameterName, value);
    }

    public IEnumerable<RunbookParameter> Parameters => Runbook.Parameters.Items;

    public Type ParameterType
    {
        get => _parameterType;
        set => this.RaiseAndSetIfChanged(ref _parameterType, value);
    }

    public IGraphicalRunbookViewModel Runbook { get; }

    public RunbookParameter RunbookParameter { get; private set; }

    protected override Task DoSave()
    {
        // The default is stored only when IsDefaultValueUsed is set, converted to ParameterType
        // through ChangeTypeTo; otherwise it is null, which on reload leaves IsDefaultValueUsed
        // false. TypeName is the type's FullName, which the constructor reads back through
        // Type.GetType.
        RunbookParameter = new RunbookParameter(Id)
        {
            Name = ParameterName,
            Description = Description,
            TypeName = ParameterType.FullName,
            IsRequired = IsRequired,
            DefaultValue = IsDefaultValueUsed ? DefaultValue?.ChangeTypeTo(ParameterType, true) : null
        };

        Runbook.AddOrUpdate(RunbookParameter);

        return Task.CompletedTask;
    }

    protected override async Task<FluentValidation.Results.ValidationResult> DoValidate()
    {
        return await Validator.ValidateAsync(this);
    }

    private object GetDefaultDefaultValue()
    {
        //
        // The default default value is null unless the parameter is not required and
        // of type bool or int
        //
        if (IsRequired)
        {
            return null;
        }

        if (ParameterType == typeof(bool))
        {
            return false;
        }

        if (ParameterType == typeof(int))
        {
            return 0;
        }

        return null;
    }
}
