/*
 * Exposes read-only status-bar values that mirror live state on the Azure, document, license,
 * message, team and tenant services. The constructor stores each service, then turns a
 * WhenAnyValue watch on one or more service properties into an ObservableAsPropertyHelper, so each
 * public property raises change notifications whenever its source changes. Two values are computed
 * rather than copied: the connection text combines the sign-in flag with the active tenant, and
 * the change count adds the unstaged and staged counts. Every helper joins one
 * CompositeDisposable, and Dispose releases them together, ending the watches on the services.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Disposables.Fluent;
using System.Reactive.Linq;
using System.Windows;
using EnsureThat;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Models.Licensing;
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.VersionControl;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.AppMenu;

/// <summary>
/// Calculates the values displayed in the status bar.
/// </summary>
public sealed class StatusBarViewModel : ReactiveObject, IDisposable
{
    /// <summary>
    /// Each ObservableAsPropertyHelper field holds the latest value of one watch set up in the
    /// constructor and backs the public property of the matching name.
    /// </summary>
    private readonly ObservableAsPropertyHelper<IDocumentViewModel> _activeDocument;
    private readonly IDocumentManager _documentManager;
    private readonly ILicenseService _licenseService;
    private readonly IMessageService _messageService;
    private readonly IAzureService _azureService;

    private readonly ITeamService _teamService;
    private readonly ITenantService _tenantService;
    /// <summary>
    /// Unlike most helpers here, this one does not copy a single source; it is built from two
    /// service values through FormatConnectionStatus.
    /// </summary>
    private readonly ObservableAsPropertyHelper<string> _connectionStatus;
    private readonly ObservableAsPropertyHelper<string> _statusMessage;
    private readonly ObservableAsPropertyHelper<bool> _signedIn;

    private readonly ObservableAsPropertyHelper<GitRepository> _repository;
    private readonly ObservableAsPropertyHelper<string> _branch;
    private readonly ObservableAsPropertyHelper<int> _changeCount;
    private readonly ObservableAsPropertyHelper<int?> _aheadCount;

    private readonly ObservableAsPropertyHelper<AppLicenseStatus> _appLicenseStatus;
    /// <summary>
    /// Owns every helper built in the constructor, so one Dispose call stops all the watches.
    /// </summary>
    private readonly CompositeDisposable _cleanUp;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="azureService"></param>
    /// <param name="documentManager"></param>
    /// <param name="licenseService"></param>
    /// <param name="messageService"></param>
    /// <param name="teamService"></param>
    /// <param name="tenantService"></param>
    public StatusBarViewModel(
        IAzureService azureService,
        IDocumentManager documentManager,
        ILicenseService licenseService,
        IMessageService messageService,
        ITeamService teamService,
        ITenantService tenantService)
    {
        // The services must be stored before any watch is built, because the WhenAnyValue
        // expressions below reach them through these fields.
        _azureService = EnsureArg.IsNotNull(azureService, nameof(azureService));
        _documentManager = EnsureArg.IsNotNull(documentManager, nameof(documentManager));
        _licenseService = EnsureArg.IsNotNull(licenseService, nameof(licenseService));
        _messageService = EnsureArg.IsNotNull(messageService, nameof(messageService));
        _teamService = EnsureArg.IsNotNull(teamService, nameof(teamService));
        _tenantService = EnsureArg.IsNotNull(tenantService, nameof(tenantService));

        // Created before the helpers so that each DisposeWith call has a container to join.
        _cleanUp = new CompositeDisposable();

        _activeDocument = this.WhenAnyValue(x => x._documentManager.ActiveDocument)
            .ToProperty(
                this,
                x => x.ActiveDocument)
            .DisposeWith(_cleanUp);

        _signedIn = this.WhenAnyValue(x => x._azureService.IsSignedIn)
            .ToProperty(
                this,
                x => x.IsSignedIn)
            .DisposeWith(_cleanUp);

        // Recomputes when either the sign-in flag or the active tenant changes, passing both
        // current values to FormatConnectionStatus.
        _connectionStatus = this
            .WhenAnyValue(
                x => x._azureService.IsSignedIn,
                x => x._tenantService.ActiveTenant,
                (isConnected, activeTenant) => FormatConnectionStatus(isConnected, activeTenant))
            .ToProperty(
                this,
                x => x.ConnectionStatus)
            .DisposeWith(_cleanUp);

        _appLicenseStatus = this.WhenAnyValue(x => x._licenseService.AppLicenseStatus)
            .ToProperty(
                this,
                x => x.AppLicenseStatus)
            .DisposeWith(_cleanUp);

        // Relays the message service's status text unchanged.
        _statusMessage = this.WhenAnyValue(x => x._messageService.StatusMessage)
            .ToProperty(
                this,
                x => x.StatusMessage)
            .DisposeWith(_cleanUp);

        _repository = this.WhenAnyValue(x => x._teamService.ActiveRepository)
            .ToProperty(
                this,
                x => x.Repository)
            .DisposeWith(_cleanUp);

        // A null head branch maps to an empty string, so Branch gets no null from this watch.
        _branch = this.WhenAnyValue(x => x._teamService.Branches.Head)
            .Select(x => x?.FriendlyName ?? string.Empty)
            .ToProperty(
                this,
                x => x.Branch)
            .DisposeWith(_cleanUp);

        // AheadBy is nullable, so AheadCount can be null as well as a number.
        _aheadCount = this.WhenAnyValue(x => x._teamService.Branches.Head.AheadBy)
            .ToProperty(
                this,
                x => x.AheadCount)
            .DisposeWith(_cleanUp);

        // Sums both counts; for example, 3 unstaged and 2 staged changes show as 5.
        _changeCount = this.WhenAnyValue(
                x => x._teamService.Changes.UnstagedCount,
                x => x._teamService.Changes.StagedCount,
                (unstaged, staged) => unstaged + staged)
            .ToProperty(
                this,
                x => x.ChangeCount)
            .DisposeWith(_cleanUp);
    }

    /// <summary>
    /// Gets the active document.
    /// </summary>
    public IDocumentViewModel ActiveDocument => _activeDocument.Value;

    /// <summary>
    /// Gets the count of ahead.
    /// </summary>
    public int? AheadCount => _aheadCount.Value;

    /// <summary>
    /// Gets the app license status.
    /// </summary>
    public AppLicenseStatus AppLicenseStatus => _appLicenseStatus.Value;

    /// <summary>
    /// Gets the branch.
    /// </summary>
    public string Branch => _branch.Value;

    /// <summary>
    /// Gets the count of changes.
    /// </summary>
    public int ChangeCount => _changeCount.Value;

    /// <summary>
    /// Gets the connection status.
    /// </summary>
    public string ConnectionStatus => _connectionStatus.Value;

    /// <summary>
    /// Gets whether the user is connected to Azure.
    /// </summary>
    /// <value><c>true</c> if this instance is connected; otherwise, <c>false</c>.</value>
    public bool IsSignedIn => _signedIn.Value;

    /// <summary>
    /// Gets the repository.
    /// </summary>
    public GitRepository Repository => _repository.Value;

    /// <summary>
    /// Gets the status message.
    /// </summary>
    public string StatusMessage => _statusMessage.Value;

    /// <inheritdoc />
    public void Dispose()
    {
        // Disposes every helper at once, which ends their watches on the services.
        _cleanUp.Dispose();
    }

    /// <summary>
    /// Formats the content of the connected label based on whether the user is signed in
    /// and which tenant is active.
    /// </summary>
    /// <param name="isConnected"></param>
    /// <param name="activeTenant"></param>
    /// <returns></returns>
    private static string FormatConnectionStatus(bool isConnected, Tenant activeTenant)
    {
        // Both conditions must hold; signed in with an active tenant named Dev, the label reads
        // "Connected to Dev".
        if (isConnected && activeTenant is not null)
        {
            return "Connected to " + activeTenant.Name;
        }

        // Reached when signed out while a tenant is active, giving "Disconnected from Dev" for the
        // same tenant.
        if (activeTenant is not null)
        {
            return "Disconnected from " + activeTenant.Name;
        }

        // No active tenant yields plain "Disconnected", even when the user is signed in.
        return "Disconnected";
    }
}
