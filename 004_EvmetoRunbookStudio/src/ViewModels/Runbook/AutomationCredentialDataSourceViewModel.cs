/*
 * Keeps a credential asset data source in step with a typed credential name, and offers a sorted
 * list of credential names for the active automation account. The constructor first copies
 * CredentialName from the incoming data source. A throttled subscription then replaces DataSource
 * whenever the name changes, and an empty name maps to a default data source. A second pipeline
 * filters the credential service's live set by account and availability, takes each name, sorts
 * the names and binds them on the main thread into Credentials. Dispose ends that list
 * subscription before calling the base class.
 */
using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Binding;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Models;
using Evmeto.RunbookStudio.Validators.Runbook;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Runbook;

/// <summary>
/// Allows editing Credential Asset Data sources
/// </summary>
/// <seealso cref="DataSourceViewModelBase{T}" />
public sealed class AutomationCredentialDataSourceViewModel : DataSourceViewModelBase<CredentialAssetDataSource>
{
    private readonly ReadOnlyObservableCollection<string> _credentials;
    private readonly IDisposable _cleanUp;

    private static readonly CredentialAssetDataSourceValidator Validator = new CredentialAssetDataSourceValidator();

    /// <summary>
    /// Initializes a new instance of the <see cref="AutomationCredentialDataSourceViewModel"/> class.
    /// </summary>
    /// <param name="dataSource">Data source.</param>
    /// <param name="azureService">Azure service</param>
    /// <param name="credentialService">Credential asset service for listing credentials</param>
    /// <param name="messageService">Message service.</param>
    public AutomationCredentialDataSourceViewModel(CredentialAssetDataSource dataSource, IAzureService azureService, IAutomationCredentialService credentialService, IMessageService messageService) : base(dataSource, messageService)
    {
        ArgumentNullException.ThrowIfNull(azureService);
        ArgumentNullException.ThrowIfNull(credentialService);

        CredentialName = DataSource.CredentialName;

        // Skip(1) drops the value WhenAnyValue emits at once on subscription, so the copied name
        // does not rebuild DataSource. The 250 ms throttle means only the settled name becomes a
        // new data source.
        this.WhenAnyValue(x => x.CredentialName)
            .Skip(1)
            .Throttle(TimeSpan.FromMilliseconds(250), RxSchedulers.MainThreadScheduler)
            .Select(x => string.IsNullOrEmpty(x) ? new CredentialAssetDataSource() : new CredentialAssetDataSource(x))
            .BindTo(this, x => x.DataSource);

        // Each change of the active account yields a new predicate, and Filter then checks every
        // credential against it again.
        var updateAccountFilterObservable = azureService
            .WhenAnyValue(az => az.ActiveAutomationAccount)
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Select(BuildFilter);

        // Bind's 25 is its reset threshold for large batches of changes. This list subscription is
        // the one held for disposal.
        _cleanUp = credentialService
            .Connect()
            .Filter(updateAccountFilterObservable)
            .Transform(credential => credential.Name)
            .Sort(SortExpressionComparer<string>.Ascending(x => x))
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Bind(out _credentials, 25)
            .Subscribe();
    }

    /// <summary>
    /// Gets list of available credentials.
    /// </summary>
    public ReadOnlyObservableCollection<string> Credentials => _credentials;

    /// <summary>
    /// Gets or sets the name of the credential asset.
    /// </summary>
    public string CredentialName
    {
        get => field;
        set => this.RaiseAndSetIfChanged(ref field, value);
    }

    /// <inheritdoc />
    protected override void Dispose(bool disposing)
    {
        _cleanUp.Dispose();
        base.Dispose(disposing);
    }

    /// <inheritdoc />
    protected override ValidationResult DoValidate() => Validator.Validate(DataSource);

    /// <summary>
    /// When no account is active, automationAccount?.Id is null, so only credentials whose
    /// AccountId is also null pass, and only if they report themselves available.
    /// </summary>
    private static Func<AutomationEntity, bool> BuildFilter(AutomationAccount? automationAccount)
    {
        return credential => credential.AccountId == automationAccount?.Id && credential.IsAvailable();
    }
}
