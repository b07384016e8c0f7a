/*
 * Base for a named group of options. The constructor rejects a null or empty display name and a
 * null options object, and each subclass supplies Save.
 */
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.AppMenu;

public abstract class OptionsGroupViewModel : ReactiveObject
{
    public abstract void Save();

    protected OptionsGroupViewModel(string displayName, IUserOptions userOptions)
    {
        DisplayName = EnsureThat.Ensure.String.IsNotNullOrEmpty(displayName, nameof(displayName));
        UserOptions = EnsureThat.Ensure.Any.IsNotNull(userOptions, nameof(userOptions));
    }

    public string DisplayName { get; }
    public IUserOptions UserOptions { get; }
}
