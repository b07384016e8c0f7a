using System.Reactive.Linq;
using System.Security;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Shared.Extensions;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Automation;

/// <summary>
/// View model for a secure field block.
/// </summary>
public class SecureConnectionFieldViewModel : ConnectionFieldViewModelBase
{
    private SecureString? _password;

    /// <summary>
    /// Initializes a new instance of the <see cref="SecureConnectionFieldViewModel"/> class.
    /// </summary>
    /// <param name="connectionField">The connection field.</param>
    /// <param name="value">The value.</param>
    public SecureConnectionFieldViewModel(AutomationConnectionFieldDefinition connectionField, string? value)
        : base(connectionField)
    {
        Value = value;

        // A null value starts with an empty secure string, so Password is never null after
        // construction.
        Password = value?.ConvertToSecureString() ?? new SecureString();

        // The first emission is skipped because Value was already set from the constructor
        // argument; later changes to the password are copied to Value as plain text, and a null
        // password becomes an empty string.
        this.WhenAnyValue(x => x.Password).Skip(1)
            .Select(x => x?.ConvertToUnsecureString() ?? string.Empty)
            .BindTo(this, x => x.Value);
    }

    /// <inheritdoc />
    public override bool HasValue => Password?.Length != 0;

    /// <summary>
    /// Gets or sets the secure password property.
    /// </summary>
    public SecureString? Password
    {
        get => _password;
        set => this.RaiseAndSetIfChanged(ref _password, value);
    }
}
