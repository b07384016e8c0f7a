/*
 * Keeps a variable asset data source in step with a typed variable name, and lists the names of
 * available variables that belong to the active automation account. The constructor first copies
 * VariableName from the incoming data source. Later name changes are throttled and passed to
 * CreateDataSource, which looks the variable up in the active account to record its data type. The
 * list pipeline filters the service's available variables by account, takes and sorts their names,
 * and binds them on the main thread into Variables. The two services are kept in fields because
 * CreateDataSource needs them after construction.
 */
using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Binding;
using EnsureThat;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Models;
using Evmeto.RunbookStudio.Validators.Runbook;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Runbook;

/// <summary>
/// Allows editing Variable Asset Data sources
/// </summary>
/// <seealso cref="DataSourceViewModelBase{T}" />
public sealed class AutomationVariableDataSourceViewModel : DataSourceViewModelBase<VariableAssetDataSource>
{
    private readonly ReadOnlyObservableCollection<string> _variables;
    private readonly IAutomationVariableService _variableService;
    private readonly IAzureService _azureService;
    private readonly IDisposable _cleanUp;

    private static readonly VariableAssetDataSourceValidator Validator = new VariableAssetDataSourceValidator();

    /// <summary>
    /// Initializes a new instance of the <see cref="AutomationVariableDataSourceViewModel"/> class.
    /// </summary>
    /// <param name="dataSource">Data source.</param>
    /// <param name="azureService">Azure service</param>
    /// <param name="variableService">Variable asset service for listing variable assets</param>
    /// <param name="messageService">Message service.</param>
    public AutomationVariableDataSourceViewModel(VariableAssetDataSource dataSource, IAzureService azureService, IAutomationVariableService variableService, IMessageService messageService) : base(dataSource, messageService)
    {
        _azureService = Ensure.Any.IsNotNull(azureService);
        _variableService = Ensure.Any.IsNotNull(variableService);

        VariableName = DataSource.VariableName;

        // Skip(1) ignores the copied value, so DataSource is replaced only after an edit. The 250
        // ms throttle turns a burst of keystrokes into one lookup.
        this.WhenAnyValue(x => x.VariableName)
            .Skip(1)
            .Throttle(TimeSpan.FromMilliseconds(250), RxSchedulers.MainThreadScheduler)
            .Select(CreateDataSource)
            .BindTo(this, x => x.DataSource);

        // Each new active account produces a new predicate, so the bound list is filtered again to
        // that account's variables.
        var updateAccountFilterObservable = azureService
            .WhenAnyValue(x => x.ActiveAutomationAccount)
            .Select(BuildFilter);

        // Connect's predicate keeps only available variables at the source, and the account filter
        // then narrows that set.
        _cleanUp = variableService
            .Connect(x => x.IsAvailable())
            .Filter(updateAccountFilterObservable)
            .Transform(x => x.Name)
            .Sort(SortExpressionComparer<string>.Ascending(x => x))
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Bind(out _variables, 25)
            .Subscribe();
    }

    /// <summary>
    /// Gets or sets the name of the asset variable.
    /// </summary>
    public string VariableName
    {
        get => field;
        set => this.RaiseAndSetIfChanged(ref field, value);
    }

    /// <summary>
    /// Gets list of available variables.
    /// </summary>
    public ReadOnlyObservableCollection<string> Variables => _variables;

    /// <inheritdoc />
    protected override void Dispose(bool disposing)
    {
        _cleanUp.Dispose();
        base.Dispose(disposing);
    }

    /// <inheritdoc />
    protected override ValidationResult DoValidate() => Validator.Validate(DataSource);

    private static Func<AutomationVariable, bool> BuildFilter(AutomationAccount? automationAccount)
    {
        return variable => variable.AccountId == automationAccount?.Id;
    }

    /// <summary>
    /// A name that is empty gives a default data source. A name typed with no active account, or
    /// with no matching variable, still becomes the data source, only without a type name.
    /// </summary>
    private VariableAssetDataSource CreateDataSource(string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            return new VariableAssetDataSource();
        }

        var account = _azureService.ActiveAutomationAccount;
        if (account is null)
        {
            return new VariableAssetDataSource(name);
        }

        var variable = _variableService.FindVariableByName(account, name);
        if (variable is null)
        {
            return new VariableAssetDataSource(name);
        }

        // A match whose data type is unknown gets an empty TypeName rather than null. For example,
        // a variable named Count with no known type yields TypeName equal to string.Empty.
        string typeName = variable.GetDataType()?.FullName ?? string.Empty;
        return new VariableAssetDataSource(name) { TypeName = typeName };
    }
}
