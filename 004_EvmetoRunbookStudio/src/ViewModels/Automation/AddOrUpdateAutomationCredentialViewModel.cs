/*
 * Backs a dialog that creates or edits an Automation credential for one account: its name,
 * description, user name and password. The constructor copies an existing credential into the
 * bindable properties, or fills blanks for a new one. For new credentials it also wires a check
 * against the credential service that the name is unique. Validation runs the static validator
 * over this view model. Saving writes the properties onto the credential, creating it through the
 * account when none was given, and stores the service's answer in Result.
 */
using ReactiveUI;

using System.Reactive.Linq;
using System.Security;

using FluentValidation.Results;

using JetBrains.Annotations;

using Evmeto.RunbookStudio.Cloud;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.Validators.Automation;

using Ensure = EnsureThat.Ensure;

namespace Evmeto.RunbookStudio.ViewModels.Automation;

public class AddOrUpdateAutomationCredentialViewModel : SaveDialogWindowBase
{
    private static readonly AddOrUpdateCredentialAssetValidator Validator = new();
    private readonly IAutomationCredentialService _credentialService;
    private SecureString? _confirmPassword;
    private string _credentialName = string.Empty;
    private string? _description;
    private bool _isCredentialNameUnique;
    private SecureString? _password;
    private string? _userName;

    public AddOrUpdateAutomationCredentialViewModel(AutomationAccount account,
                                                    IAutomationCredentialService credentialService,
                                                    IMessageService messageService,
                                                    AutomationCredential? credential = null)
                          : base(messageService)
    {
        _credentialService = Ensure.Any.IsNotNull(credentialService);

        Account = account;
        Credential = credential;

        // Change notifications are held back while the initial values are copied in, so loading an
        // existing credential does not raise PropertyChanged for each field.
        using (SuppressChangeNotifications())
        {
            CredentialId = credential?.Id ?? 0;
            CreationTime = credential?.CloudCreatedOn;
            CredentialName = credential?.Name ?? string.Empty;
            Description = credential?.Description ?? string.Empty;
            UserName = credential?.UserName ?? string.Empty;
            Password = credential?.Password.ConvertToSecureString() ?? new SecureString();
            // The confirmation field starts as the very same SecureString instance as Password, so
            // a loaded credential begins with matching entries.
            ConfirmPassword = Password;
        }

        // For an existing credential nothing passes the filter, so the flag stays at the true
        // supplied by StartWith. For a new one, each non-empty name is checked through the
        // service, while an empty name emits nothing and leaves the last result in place.
        this.WhenAnyValue(x => x.CredentialName)
            .Where(x => credential is null && !string.IsNullOrEmpty(x))
            .Select(x => _credentialService.IsCredentialNameUnique(account, x))
            .StartWith(true)
            .BindTo(this, x => x.IsCredentialNameUnique);
    }

    public AutomationAccount Account { get; }

    public AutomationCredential? Credential { get; private set; }

    public SecureString? ConfirmPassword
    {
        get => _confirmPassword;
        set => this.RaiseAndSetIfChanged(ref _confirmPassword, value);
    }

    public DateTimeOffset? CreationTime { get; }

    public int CredentialId { get; }

    public string CredentialName
    {
        get => _credentialName;
        set => this.RaiseAndSetIfChanged(ref _credentialName, value);
    }
    public string? Description
    {
        get => _description;
        set => this.RaiseAndSetIfChanged(ref _description, value);
    }

    public bool IsCredentialNameUnique
    {
        get => _isCredentialNameUnique;
        set => this.RaiseAndSetIfChanged(ref _isCredentialNameUnique, value);
    }

    [UsedImplicitly]
    public SecureString? Password
    {
        get => _password;
        set => this.RaiseAndSetIfChanged(ref _password, value);
    }

    public string? UserName
    {
        get => _userName;
        set => this.RaiseAndSetIfChanged(ref _userName, value);
    }

    protected override async Task DoSave()
    {
        if (Credential is null)
        {
            // A new credential is created through the account under the entered name; an edited
            // credential keeps the name it was loaded with, because CredentialName is not written
            // back below.
            Credential = Account.CreateCredential(CredentialName);
        }

        Credential.Id = CredentialId;
        Credential.Description = Description;
        Credential.UserName = UserName;
        // The password leaves SecureString form here because the model holds it as a plain string.
        Credential.Password = Password.ConvertToUnsecureString();

        Result = await _credentialService.CreateOrUpdateAsync(Credential);
    }

    protected override async Task<ValidationResult> DoValidate()
    {
        return await Validator.ValidateAsync(this);
    }
}
