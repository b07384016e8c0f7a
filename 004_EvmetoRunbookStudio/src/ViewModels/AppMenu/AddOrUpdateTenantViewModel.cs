/*
 * Backs a save dialog for adding or editing a tenant. Setting Tenant copies its name and IDs into
 * editable strings. Typing an application ID that parses as a GUID derives RedirectUri from it.
 * Saving writes the strings onto the edited tenant, or onto a new one, and passes it to the tenant
 * service. Validation uses a single shared validator, and the copy command is enabled only while
 * RedirectUri is not blank.
 */
using DynamicData;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Validators;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using System;
using System.Collections.ObjectModel;
using System.Reactive.Linq;
using System.Threading.Tasks;

namespace Evmeto.RunbookStudio.ViewModels.AppMenu;

public partial class AddOrUpdateTenantViewModel : SaveDialogWindowBase
{
    private readonly IFileService _fileService;
    private readonly ITenantService _tenantService;
    private readonly ReadOnlyObservableCollection<Tenant> _tenants;
    private readonly IObservable<bool> _canCopyRedirectUri;
    private readonly IDisposable _cleanUp;

    [Reactive] private Tenant _tenant;
    [Reactive] private string _applicationId = string.Empty;
    [Reactive] private string _name = string.Empty;
    [Reactive] private string _tenantId = string.Empty;
    [Reactive] private string _redirectUri = string.Empty;

    public AddOrUpdateTenantViewModel(IUserOptions options, IFileService fileService, IMessageService messageService, ITenantService tenantsService) : base(messageService)
    {
        EnsureThat.Ensure.Any.IsNotNull(options);
        _tenantService = EnsureThat.Ensure.Any.IsNotNull(tenantsService);
        _fileService = EnsureThat.Ensure.Any.IsNotNull(fileService);

        // Feeds CanExecute of the generated copy command.
        _canCopyRedirectUri = this.WhenAnyValue(x => x.RedirectUri, x => !string.IsNullOrWhiteSpace(x));

        _cleanUp = tenantsService.Connect()
            .Bind(out _tenants).Subscribe();

        this.WhenAnyValue(x => x.Tenant)
            .WhereNotNull()
            .Subscribe(tenant =>
            {
                Name = tenant.Name;
                // Format D gives the hyphenated 8-4-4-4-12 form without braces.
                TenantId = $"{tenant.TenantId:D}";
                ApplicationId = $"{tenant.ApplicationId:D}";
            });

        // A value is used only after 150 ms without further edits. Text that is not a GUID, such
        // as "abc", leaves RedirectUri as it was.
        this.WhenAnyValue(x => x.ApplicationId)
            .Throttle(TimeSpan.FromMilliseconds(150), ReactiveUI.RxSchedulers.MainThreadScheduler)
            .Where(x => Guid.TryParse(x, out _))
            .Select(x => $"ms-appx-web://Microsoft.AAD.BrokerPlugin/{x}")
            .BindTo(this, x => x.RedirectUri);
    }

    public ReadOnlyObservableCollection<Tenant> Tenants => _tenants;

    protected override void Dispose(bool disposing)
    {
        // Ends the tenant list subscription before the base class disposes.
        _cleanUp.Dispose();
        base.Dispose(disposing);
    }

    protected override Task DoSave()
    {
        // This keeps the Tenant assignment below from triggering the subscription that copies a
        // tenant back into the edit fields.
        using var _ = SuppressChangeNotifications();
        // A new tenant is created only when none is being edited. An existing one is changed in
        // place.
        Tenant ??= new Tenant(_name);
        Tenant.Name = _name;
        // Guid.Parse throws on text that is not a GUID, so both ID fields must hold valid GUIDs
        // when this runs.
        Tenant.TenantId = Guid.Parse(_tenantId);
        Tenant.ApplicationId = Guid.Parse(_applicationId);
        Tenant.RedirectUri = _redirectUri;
        _tenantService.AddOrUpdate(Tenant);
        return Task.CompletedTask;
    }

    protected override async Task<ValidationResult> DoValidate()
    {
        return await AddOrUpdateTenantValidator.ValidateAsync(this);
    }

    [ReactiveCommand(CanExecute = nameof(_canCopyRedirectUri))]
    private void CopyRedirectUri()
    {
        _fileService.CopyTextToClipboard(_redirectUri);
    }

    /// <summary>
    /// One validator instance is shared by all dialogs.
    /// </summary>
    private static readonly TenantRegistrationValidator AddOrUpdateTenantValidator = new();
}
