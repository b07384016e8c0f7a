/*
 * Collects the settings for exporting smart connections (a tenant, a target zip path, a password
 * pair and an export-all flag) and writes the export through the connection service. The
 * constructor subscribes to the tenant service's change stream, keeps a name-sorted list bound on
 * the UI scheduler, and picks a tenant on each change. The base dialog class drives saving and
 * validation through DoSave and DoValidate, and the validator reads this object's properties. The
 * tenant subscription is held in one composite that Dispose releases.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Security;
using System.Threading.Tasks;
using System.Windows.Input;
using DynamicData;
using DynamicData.Binding;
using EnsureThat;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Validators;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.AppMenu;

public class ExportSmartConnectionsViewModel : SaveDialogWindowBase
{
    /// <summary>
    /// Save-dialog filter format: label and pattern pairs separated by '|', so zip files are
    /// offered first and any file second.
    /// </summary>
    private const string FileFilter = "Zip Files (*.zip)|*.zip|All Files (*.*)|*.*";
    /// <summary>
    /// Static and shared by every instance; the state it checks comes from the view model passed to
    /// ValidateAsync.
    /// </summary>
    private static readonly ExportSmartConnectionsValidator Validator = new ExportSmartConnectionsValidator();
    private readonly ReadOnlyObservableCollection<Tenant> _tenants;
    private readonly ISmartConnectionService _connectionService;
    private readonly CompositeDisposable _cleanUp;
    private bool exportAllConnections;
    private Tenant? tenant;
    /// <summary>
    /// Both password fields start as empty SecureString instances rather than null.
    /// </summary>
    private SecureString confirmPassword = new SecureString();
    private string filePath = string.Empty;
    private SecureString password = new SecureString();

    public ExportSmartConnectionsViewModel(ISmartConnectionService connectionService, IDialogService dialogService, IMessageService messageService, ITenantService tenantService)
        : base(messageService)
    {
        // Only the connection service is stored; the tenant and dialog services are captured by
        // the closures below.
        _connectionService = Ensure.Any.IsNotNull(connectionService, nameof(connectionService));
        Ensure.Any.IsNotNull(tenantService, nameof(tenantService));
        Ensure.Any.IsNotNull(dialogService, nameof(dialogService));

        // Load and sort Tenants
        var tenantsSubscription = tenantService
            .Connect()
            .Sort(SortExpressionComparer<Tenant>.Ascending(x => x.Name), SortOptimisations.None)
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Bind(out _tenants)
            .ToCollection()
            .Subscribe(x => Tenant = tenantService.ActiveTenant ?? x.FirstOrDefault());

        // Opens the save dialog seeded with the current FilePath; a cancelled dialog (null or
        // empty name) leaves FilePath unchanged.
        BrowseFilePath = ReactiveCommand.Create(() =>
        {
            string? fileName = dialogService.ShowSaveFileDialog(FilePath, FileFilter, ".zip");
            if (!string.IsNullOrEmpty(fileName))
            {
                FilePath = fileName;
            }
        });

        // Disposing this composite ends the tenant binding and the tenant reselection.
        _cleanUp = new CompositeDisposable(tenantsSubscription);
    }

    public ICommand BrowseFilePath { get; }

    public SecureString ConfirmPassword
    {
        get => confirmPassword;
        set => this.RaiseAndSetIfChanged(ref confirmPassword, value);
    }

    public bool ExportAllConnections
    {
        get => exportAllConnections;
        set => this.RaiseAndSetIfChanged(ref exportAllConnections, value);
    }

    public string FilePath
    {
        get => filePath;
        set => this.RaiseAndSetIfChanged(ref filePath, value);
    }

    public SecureString Password
    {
        get => password;
        set => this.RaiseAndSetIfChanged(ref password, value);
    }

    public Tenant? Tenant
    {
        get => tenant;
        set => this.RaiseAndSetIfChanged(ref tenant, value);
    }

    public ReadOnlyCollection<Tenant> Tenants => _tenants;

    protected override void Dispose(bool disposing)
    {
        _cleanUp.Dispose();
    }

    protected override async Task DoSave()
    {
        // Export-all is also used when no tenant is selected, for example when the tenant list is
        // empty and there is no active tenant.
        if (ExportAllConnections || Tenant == null)
        {
            // Task.Run keeps the export off the calling thread, and ConfigureAwait(true) resumes
            // on the captured context.
            await Task.Run(() => _connectionService.ExportConnections(FilePath, Password)).ConfigureAwait(true);
        }
        else
        {
            // Tenant is non-null here because the first branch handles null.
            await Task.Run(() => _connectionService.ExportConnections(Tenant, FilePath, Password)).ConfigureAwait(true);
        }
    }

    protected override async Task<ValidationResult> DoValidate()
    {
        // Returns the validator's result for this instance to the base class.
        return await Validator.ValidateAsync(this).ConfigureAwait(true);
    }
}
