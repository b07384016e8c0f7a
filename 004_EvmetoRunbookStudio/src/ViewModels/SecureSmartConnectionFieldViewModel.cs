/*
 * Holds a secret connection field as a SecureString, seeding it from the starting value and
 * copying each later password change back to Value as plain text.
 */
using System.Reactive.Linq;
using System.Security;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels;

public class SecureSmartConnectionFieldViewModel : SmartConnectionFieldViewModelBase
{
    private SecureString _password;

    public SecureSmartConnectionFieldViewModel(SmartConnectionFieldDefinition connectionField, string value) : base(connectionField)
    {
        Value = value;
        Password = (value?.ConvertToSecureString()) ?? new SecureString();

        // Skip(1) drops the initial emission, so construction leaves Value as passed; a null
        // password set later becomes an empty string.
        this.WhenAnyValue(x => x.Password)
            .Skip(1)
            .Select(x => x?.ConvertToUnsecureString() ?? string.Empty)
            .BindTo(this, x => x.Value);

    }

    public override bool HasValue => Password?.Length != 0;

    public SecureString Password
    {
        get => _password;
        set => this.RaiseAndSetIfChanged(ref _password, value);
    }
}
